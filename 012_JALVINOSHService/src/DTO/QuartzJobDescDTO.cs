/*
 * Holds the settings of one scheduled job, including its type, group, cron expression and data
 * map. The job name and the trigger name both come from the same Name, so the two always stay
 * paired.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class QuartzJobDescDTO
    {
        public const string JOB_NAME_PREFIX = "job_";
        public const string TRIGGER_NAME_PREFIX = "trg_";

        public QuartzJobDescDTO()
        {
            // New descriptors are durable by default. Recover keeps the bool default of false.
            this.Durable = true;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string TypeName { get; set; }

        public bool Durable { get; set; }

        public bool Recover { get; set; }

        public string DataMap { get; set; }

        public string Group { get; set; }

        public string Cron { get; set; }

        public Type JobType { get; set; }

        public string JobName
        {
            get
            {
                // For example, Name "sync" gives "job_sync". A null, empty or whitespace Name
                // gives an empty string rather than the bare prefix.
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    return JOB_NAME_PREFIX + Name;
                }
                return string.Empty;
            }
        }

        public string TriggerName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    return TRIGGER_NAME_PREFIX + Name;
                }
                return string.Empty;
            }
        }
    }
}
