using System;
using System.Data;
using System.IO;
using System.Linq;
using DorveLio.BLL;
using DorveLio.WCFService.api.crm;
using DorveLio.WCFService.CRMService;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveLio.Tests
{
    /// <summary>
    /// Base of the job tests: a fresh database file (test.db, made from the schema once and copied, its administrator taken out unless asked for), the WeChat /
    /// business-registration stand-in on the port of the WxApiUrl setting, and the two services as the start program hosts them.
    /// </summary>
    public abstract class ServiceTest
    {
        static readonly string Db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.db");
        /// <summary>
        /// The template's name carries the ticks of the newest file in db, so a changed schema file
        /// leads to a new template.
        /// </summary>
        static readonly string Template = Db + "." + Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db")).Max(File.GetLastWriteTimeUtc).Ticks;
        /// <summary>
        /// Static, so one stub serves every test and is started once, on the first use of
        /// ServiceTest.
        /// </summary>
        protected static readonly WeChatStub.Server WeChat = StartWeChat();

        protected readonly DorveLioCRMService Soap;
        protected readonly CRMApi Api;

        protected ServiceTest() : this(false) { }

        /// <param name="seededAdministrator">keep the administrator the schema seeds (t_User 1); without him, as most tests want, the users
        /// a test adds (its company's, from the ERP) are numbered from 1 (SQLite's counter reset, as DBCC CHECKIDENT would reseed SQL Server's)</param>
        protected ServiceTest(bool seededAdministrator)
        {
            if (!File.Exists(Template))
            {
                File.Delete(Db);
                // With test.db deleted, the first query builds a new database file, which is then
                // copied as the template.
                Sql("select 1");
                File.Copy(Db, Template);
            }
            // Every test starts from the template, so no test sees another test's rows.
            File.Copy(Template, Db, true);
            if (!seededAdministrator)
                Sql("delete from t_RoleUser where FUserID=1 delete from crm_User where FID=1 delete from t_User where FID=1 delete from sqlite_sequence where name='t_User'");
            Soap = new DorveLioCRMService();
            Api = new CRMApi();
        }

        static WeChatStub.Server StartWeChat()
        {
            var server = new WeChatStub.Server();
            server.Start(System.Configuration.ConfigurationManager.AppSettings["WxApiUrl"]);
            return server;
        }

        /// <summary>Runs a batch on the test database, @p0.. standing for the values; returns its first result set.</summary>
        protected static DataTable Sql(string sql, params object[] values)
        {
            // Replacing from the highest index down keeps "@p1" from matching the start of "@p10".
            for (int i = values.Length - 1; i >= 0; i--)
                sql = sql.Replace("@p" + i, values[i] == null ? "NULL" : values[i] is string ? "N'" + ((string)values[i]).Replace("'", "''") + "'" : Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture));
            return new SqlServerHelper().ExecuteQuery(sql);
        }

        /// <summary>Adds an active user (t_User and crm_User); returns its FID.</summary>
        protected static int AddUser(string number, string name, string pwd, string mobile = null, string email = null)
        {
            // The user number must be unique, because crm_User and the returned FID are found by
            // FNumber.
            return Convert.ToInt32(Sql(@"insert into t_User(FNumber,FName,FPwd,FMobilePhone,FEmail,FBan) values(@p0,@p1,@p2,@p3,@p4,0)
                insert into crm_User(FID) select FID from t_User where FNumber=@p0
                select FID from t_User where FNumber=@p0", number, name, pwd, mobile, email).Rows[0][0]);
        }

        /// <summary>The given columns of each row: "a,b;a,b".</summary>
        protected static string Rows(DataTable t, params string[] cols) =>
            string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join(",", cols.Select(c => Convert.ToString(r[c])))));

        /// <summary>Parses a CRMApi answer {"Code":..,"Result":..}.</summary>
        protected static JObject Json(string answer) => JObject.Parse(answer);
    }
}
