// Stand-in for EVMETOR.Core.Data.Flying.FakeParameter / FakeMsSqlParameter / ParameterUtils (outside
// library): a provider-neutral parameter that MsSqlContext turns into a SqlParameter. When
// ExplicitParameter holds a ready DbParameter (e.g. a table-valued one) that one is used as it is.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.Core.Data.Flying
{
    public class FakeParameter
    {
        public FakeParameter() { }

        public FakeParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public int? Size { get; set; }
        public object ExplicitParameter { get; set; }

        public virtual DbParameter ToDbParameter()
        {
            var explicitParameter = ExplicitParameter as DbParameter;
            if (explicitParameter != null) return explicitParameter;
            var p = new SqlParameter(Name, Value ?? System.DBNull.Value);
            if (Size.HasValue) p.Size = Size.Value;
            return p;
        }

        public virtual FakeParameter CloneParameter()
        {
            return new FakeParameter(Name, Value) { Size = Size, ExplicitParameter = CloneExplicit() };
        }

        protected object CloneExplicit()
        {
            var p = ExplicitParameter as System.ICloneable;
            return p != null ? p.Clone() : ExplicitParameter;
        }
    }

    public class FakeMsSqlParameter : FakeParameter
    {
        public FakeMsSqlParameter() { }

        public FakeMsSqlParameter(string name, object value) : base(name, value) { }

        public SqlDbType? SqlDbType { get; set; }

        public override DbParameter ToDbParameter()
        {
            if (ExplicitParameter is DbParameter) return (DbParameter)ExplicitParameter;
            var p = new SqlParameter(Name, Value ?? System.DBNull.Value);
            if (SqlDbType.HasValue) p.SqlDbType = SqlDbType.Value;
            if (Size.HasValue) p.Size = Size.Value;
            return p;
        }

        public override FakeParameter CloneParameter()
        {
            return new FakeMsSqlParameter(Name, Value) { SqlDbType = SqlDbType, Size = Size, ExplicitParameter = CloneExplicit() };
        }
    }

    public static class ParameterUtils
    {
        /// <summary>Copies the parameters, so one list can serve several commands.</summary>
        public static List<FakeParameter> Clone(this IEnumerable<FakeParameter> parameters)
        {
            return parameters == null ? new List<FakeParameter>() : parameters.Select(p => p.CloneParameter()).ToList();
        }
    }
}
