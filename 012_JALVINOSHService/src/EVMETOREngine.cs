/*
 * Hosts the service engine, a single EVMETOREngine object that Initialize builds from the connection
 * string, command-line arguments and app settings. Initialize registers it in a fresh Castle
 * Windsor container and exposes it through the static Instance property. It then hands control to
 * the startup task whose Order is 999. StartService blocks until SQL Server answers a query,
 * reloads the branch configuration and runs every other startup task in ascending Order. The
 * socket host, database logger and container are resolved on each property access rather than
 * cached.
 */
using Castle.Windsor;
using log4net;
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.Infrastructure;
using JALVINO.SH.Service.Infrastructure.DependencyManagement;
using JALVINO.SH.Service.Upgrade;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Utils;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace JALVINO.SH.Service
{
    /// <summary>
    /// Its constructor is private, so Initialize is the only place an instance is made and
    /// registered.
    /// </summary>
    public class EVMETOREngine : IEngine
    {
        /// <summary>
        /// AppVersion.MinimalVersion marks "not read yet"; the getter replaces it on first access.
        /// </summary>
        private AppVersion _version = AppVersion.MinimalVersion;
        public AppVersion Version
        {
            get
            {
                if (_version == AppVersion.MinimalVersion)
                {
                    // Reads the file version of the file named by the AppDomain's application name
                    // in the base directory.
                    _version = AppVersion.GetFileVersion(new System.IO.FileInfo(
                        System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        AppDomain.CurrentDomain.SetupInformation.ApplicationName)
                        ));
                    // A file that still yields the minimal version is an error. Because _version
                    // stays minimal, every later Version access retries the read and throws again.
                    if (_version == AppVersion.MinimalVersion)
                        throw new System.ApplicationException(string.Format("应用程序版本{0}不正确。",
                            _version.ToString()));
                }
                return _version;
            }
        }

        /// <summary>
        /// Set only by Startup; it makes a repeated StartService call return at once.
        /// </summary>
        public bool IsServiceRunning { get; private set; }
        public SocketHost SocketHost
        {
            // Resolves the singleton registered under branch_socket_client in
            // RegisterDependencies; the two names must stay identical.
            get { return _container.Resolve<SocketHost>("branch_socket_client"); }
        }
        public IObjectContainer Container
        {
            get { return _container.Resolve<IObjectContainer>(); }
        }
        /// <summary>
        /// Created in Initialize with the connection string and debug flag; StartService later
        /// calls Load(false) on it.
        /// </summary>
        public BranchConfig Config { get; private set; }

        public BackgroundTransWorker BackgroundWorker { get; private set; }
        
        public IDbLoggerUtil DbLogger
        {
            get { return _container.Resolve<IDbLoggerUtil>();  }
        }

        public BootType RunningType { get; private set; }

        public string[] StartupArgs { get; private set; }

        /// <summary>
        /// Static and replaced on every Initialize. Instance and all resolving properties use the
        /// container built last, and it is null until the first RegisterDependencies.
        /// </summary>
        private static WindsorContainer _container;

        /// <summary>
        /// The background worker is created here, so it exists before any startup task runs.
        /// </summary>
        private EVMETOREngine()
        {
            BackgroundWorker = new BackgroundTransWorker();
        }

        /// <summary>
        /// 启动业务服务
        /// </summary>
        public void StartService()
        {
            if (IsServiceRunning) { return; }

            // Polling interval in milliseconds; the db_check_interval setting is in seconds.
            // Example: "30" gives 30000 ms. A value TryConvert cannot read falls back to its
            // argument 15, giving 15000 ms, and a missing setting keeps the 15000 default.
            int dbCheckInterval = 15000;
            var dbInterval = ConfigurationManager.AppSettings["db_check_interval"];
            if (dbInterval != null)
                dbCheckInterval = dbInterval.TryConvert<int>(15) * 1000;

            bool dbStarted;
            // Blocks the calling thread with no upper limit, so a server that never answers keeps
            // the service waiting here.
            do
            {
                dbStarted = CheckDatabaseStarted(Config.DbConnectionString);
                if (!dbStarted)
                    Thread.Sleep(dbCheckInterval);
            } while (!dbStarted);

            // Runs only once the database is reachable; Instance is this same object when
            // RegisterDependencies registered it.
            Instance.Config.Load(false);

            Startup();
        }
        
        private bool CheckDatabaseStarted(string connectionString)
        {
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT @@VERSION";
                    cmd.ExecuteScalar();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("启动后台任务时DB连接无效！", ex);
                return false;
            }
        }

        private void Startup()
        {
            try
            {
                // Each IStartupTask class is created through its parameterless constructor. Order
                // 999 is reserved for the boot task that Execute runs, so only tasks below 999 run
                // here, lowest Order first. Example: tasks with Order 5, 1 and 999 run as 1 then
                // 5.
                Instance.Container.Get<ITypeFinder>()
                        .FindClassesOfType<IStartupTask>(true)
                        .Select(t => Activator.CreateInstance(t) as IStartupTask)
                        .Where(t => t.Order < 999)
                        .OrderBy(t => t.Order)
                        .ToList()
                        .ForEach(t =>
                        {
                            try
                            {
                                // CodeTimer times a single run of the task; the elapsed time is
                                // logged only in debug mode.
                                var p = CodeTimer.Time(t.Description, 1, () => t.Execute());
                                Logger.DebugFormat("启动过程：[{0}]耗时：{1}ms。", t.Description, p.ElapsedMillisecondsOnce);
                            }
                            catch (ApplicationStartupException se)
                            {
                                Logger.Error("程序启动错误：", se);
                                // An ApplicationStartupException with Terminated set ends the
                                // process with -1; otherwise it is logged and the remaining tasks
                                // still run. Any other exception leaves the loop for the outer
                                // catch, skipping the remaining tasks.
                                if (se.Terminated)
                                    Environment.Exit(-1);
                            }
                        });

                // Reached only when every task finished or failed with a non-terminating
                // ApplicationStartupException.
                IsServiceRunning = true;
            }
            catch (Exception ex)
            {
                IsServiceRunning = false;
                Logger.Error("未知程序启动错误：", ex);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Resolves the object registered with Instance(this) in RegisterDependencies. Before the
        /// first Initialize the container is null and this throws.
        /// </summary>
        public static IEngine Instance
        {
            get { return _container.Resolve<IEngine>(); }
        }        

        /// <summary>
        /// 初始化引擎
        /// </summary>
        /// <param name="forceRecreate">是否强制数据库升级</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void Initialize(bool forceRecreate)
        {
            // MethodImplOptions.Synchronized on a static method locks on the type, so concurrent
            // Initialize calls run one after another.
            try
            {
                string connectionString = BranchConfig.GetDatabaseConnectionString();
                // args[0] is the executable path, so only the first real argument selects the
                // BootType.
                string[] args = Environment.GetCommandLineArgs();
                BootType type = BootType.Config;
                if (args.Length > 1)
                {
                    try
                    {
                        // Removes every '-' and '/' and parses the rest case-insensitively:
                        // "--config" or "/CONFIG" both become BootType.Config. Any parse failure
                        // is logged and falls back to Config.
                        string arg = args.Skip(1).FirstOrDefault().Replace("-", string.Empty).Replace("/", string.Empty);
                        type = (BootType)Enum.Parse(typeof(BootType), arg, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                        type = BootType.Config;
                    }
                }

                // Debug mode is on only when the IsDebugMode setting reads True in any letter
                // case; a missing setting gives false.
                bool isDebugMode = string.Equals(ConfigurationManager.AppSettings["IsDebugMode"],
                    bool.TrueString,
                    StringComparison.CurrentCultureIgnoreCase);

                EVMETOREngine engine = new EVMETOREngine()
                {
                    Config = new BranchConfig
                    {
                        DbConnectionString = connectionString,
                        IsDebugMode = isDebugMode
                    },
                    RunningType = type,
                    StartupArgs = args
                };
                // Must come before the Logger.Debug calls below, because Logger.Debug reads the
                // debug flag through Instance, which resolves from the container built here.
                engine.RegisterDependencies();

                Logger.Debug("接收到的启动参数：" + string.Join(",", args));
                Logger.Debug("当前程序启动类型：" + type.ToString());

                // Runs the Order 999 boot task chosen by Execute.
                engine.Execute();
            }
            catch (System.Reflection.ReflectionTypeLoadException rex)
            {
                Logger.Error("程序启动错误", rex);
                // LoaderExceptions hold the per-type load failures that the outer exception only
                // summarizes. Each one is logged separately before the process exits with -2.
                if (rex.LoaderExceptions != null && rex.LoaderExceptions.Count() > 0)
                {
                    foreach (var ex in rex.LoaderExceptions)
                        Logger.Error(ex);
                }
                Environment.Exit(-2);
            }
            catch (Exception ex)
            {
                Logger.Error("程序启动错误", ex);
                Environment.Exit(-2);
            }
        }        

        /// <summary>
        /// Builds a new container on every call. Singletons are shared for the life of the process,
        /// while the database helper and context are transient, giving a new instance on each
        /// resolve.
        /// </summary>
        private void RegisterDependencies()
        {
            _container = new WindsorContainer();

            // Wraps this same container, so code asking for IObjectContainer resolves through it.
            _container.Register(Castle.MicroKernel.Registration.Component.For<IObjectContainer>()
                                   .Instance(new WindsorObjectContainer(_container))
                                   .LifestyleSingleton()
                               );

            _container.Register(Castle.MicroKernel.Registration.Component.For<ITypeFinder>()
                                   .ImplementedBy<AppDomainTypeFinder>()
                                   .LifestyleSingleton()
                                );

            _container.Register(Castle.MicroKernel.Registration.Component.For<SocketHost>()
                                   .Named("branch_socket_client")
                                   .LifestyleSingleton()
                                );

            // Registers this object itself, which is what makes EVMETOREngine.Instance return it.
            _container.Register(Castle.MicroKernel.Registration.Component.For<IEngine>()
                                   .Instance(this)
                                   .LifestyleSingleton()
                                );

            _container.Register(Castle.MicroKernel.Registration.Component.For<IDbLoggerUtil>()
                                    .ImplementedBy<JalviNoDatabaseLogger>()
                                    .LifestyleSingleton()
                                );

            _container.Register(Castle.MicroKernel.Registration.Component.For<DatabaseUpgradeContext>()
                                    .ImplementedBy<DatabaseUpgradeContext>()
                                    .LifestyleSingleton()
                                );

            _container.Register(Castle.MicroKernel.Registration.Component.For<EVMETOR.Core.Data.IDatabaseHelper>()
                                    .ImplementedBy<EVMETOR.Core.Data.MsSqlHelper>()
                                    .DependsOn(new Castle.MicroKernel.Registration.DynamicParametersDelegate((kernel, dictionary) =>
                                    {
                                        // The delegate runs at each resolution, so every new
                                        // helper receives Config.DbConnectionString as it stands
                                        // at that moment.
                                        dictionary.Add("connectionString", Config.DbConnectionString);
                                    }))
                                    .LifestyleTransient()
                                );

            //替代原来的数据访问，新的数据访问2018-2-4
            _container.Register(Castle.MicroKernel.Registration.Component.For<EVMETOR.Core.Data.Flying.IDbContext>()
                                    .ImplementedBy<EVMETOR.Core.Data.Flying.Drivers.SqlServer.MsSqlContext>()
                                    .DependsOn(new Castle.MicroKernel.Registration.DynamicParametersDelegate((kernel, dictionary) =>
                                    {
                                        // Supplies the same per-resolution connection string as
                                        // the helper above.
                                        dictionary.Add("connectionString", Config.DbConnectionString);
                                    }))
                                    .LifestyleTransient()
                                );

            _container.Register(Castle.MicroKernel.Registration.Component.For<AESHelper>()
                                    .LifestyleSingleton()
                                );

            //安装组件来完成服务注册
            _container.Install(new SocketServiceInstaller(),
                                new DataTransServiceInstaller());

            //拦截器
            EVMETOR.Core.Data.Interception.GlobalDbInterception.Add(new DbCommandInterceptor());
        }

        /// <summary>
        /// Picks the first IStartupTask class with Order 999 as the boot task and runs it. Without
        /// one, the process exits with -1, and the message is logged only in debug mode.
        /// </summary>
        private void Execute()
        {
            var task = Instance.Container.Get<ITypeFinder>()
                    .FindClassesOfType<IStartupTask>(true)
                    .Select(t => Activator.CreateInstance(t) as IStartupTask)
                    .FirstOrDefault(t => t.Order == 999);
            if (task == null)
            {
                Logger.Debug("没有启动类型。");
                Environment.Exit(-1);
            }
            task.Execute();
        }
    }
}
