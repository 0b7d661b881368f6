/*
 * Each test starts from a fresh SQLite file: xUnit makes a new instance per test, so the
 * constructor deletes lib.db and rebuilds the EMP table with two rows (001 Amy pay 100, 002 Ben
 * pay 200). Every expected total below is worked from those rows. Results are checked through
 * DataAccessBase itself, using the Count and Scalar helpers over the "lib" connection, so a fault
 * in RunSQL can surface in any test. The last test instead uses the program's own database,
 * through ProgramRun and the "default" connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using PELDERIX.Library.DataAccess;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>
    /// DataAccessBase, DataTransaction and GenerateSQL on SQLite (connection "lib" of App.config).
    /// Mono.Data.Sqlite refuses CommandType.StoredProcedure, which the parameterised DataTable and
    /// reader forms set first; those run through the OLE DB stand-in in the program's tests.
    /// </summary>
    public class DataAccessTests
    {
        /// <summary>
        /// The "lib" and "locked" connections must open this same file, since those tests read the
        /// rows the constructor writes here.
        /// </summary>
        static readonly string DbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib.db");

        public DataAccessTests()
        {
            // File.Delete does not throw when the file is absent, so the first run needs no check.
            File.Delete(DbFile);
            SqliteConnection.CreateFile(DbFile);
            // The primary key on EMPNO is what makes the duplicate '001' insert in the transaction
            // test fail. The INTEGER PAY column is why SUM and COUNT come back as 64-bit values
            // and are compared through Convert.ToInt64.
            new DataAccessBase().ExecuteSQL("CREATE TABLE EMP (EMPNO TEXT PRIMARY KEY, NAME VARCHAR(12), PAY INTEGER)", "lib");
            new DataAccessBase().ExecuteSQL("INSERT INTO EMP VALUES ('001', 'Amy', 100), ('002', 'Ben', 200)", "lib");
        }

        /// <summary>
        /// Builds SQLite parameters whose "@" names match the placeholders in the SQL and in the
        /// GenerateSQL output.
        /// </summary>
        static DbParameter Param(string name, object value)
        {
            return new SqliteParameter(name, value);
        }

        [Fact]
        public void RunSqlFormsReadAndWrite()
        {
            var db = new DataAccessBase();
            DataTable table = db.RunSQL("SELECT * FROM EMP ORDER BY EMPNO", "T1", "lib");
            Assert.Equal("T1", table.TableName);
            Assert.Equal(new object[] { "001", "002" }, new object[] { table.Rows[0]["EMPNO"], table.Rows[1]["EMPNO"] });

            DataSet ds = new DataSet();
            db.RunSQL("SELECT NAME FROM EMP", ref ds, "Names", "lib");
            Assert.Equal(2, ds.Tables["Names"].Rows.Count);

            object scalar;
            // SUM(PAY) is 100 + 200 = 300.
            db.RunSQL("SELECT SUM(PAY) FROM EMP", "lib", out scalar);
            Assert.Equal(300L, Convert.ToInt64(scalar));
            db.RunSQL("SELECT NAME FROM EMP WHERE EMPNO=@E", "lib", new IDataParameter[] { Param("@E", "002") }, out scalar);
            Assert.Equal("Ben", scalar);

            using (DbDataReader reader = db.RunSQL("SELECT NAME FROM EMP ORDER BY EMPNO", "lib"))
            {
                Assert.True(reader.Read());
                Assert.Equal("Amy", reader.GetString(0));
            }
            int rows;
            // Both rows match, so rows is 2. The DELETE below removes only 001, so rows is 1.
            db.RunSQL("UPDATE EMP SET PAY = PAY + 1", out rows, "lib");
            Assert.Equal(2, rows);
            db.RunSQL("DELETE FROM EMP WHERE EMPNO=@E", out rows, "lib", new IDataParameter[] { Param("@E", "001") });
            Assert.Equal(1, rows);
            // A DELETE that matches nothing gives false, yet ErrorMsg stays empty, so false here
            // means no row changed, not a failure.
            Assert.False(db.ExecuteSQL("DELETE FROM EMP WHERE EMPNO='none'", "lib"));
            Assert.Equal("", db.ErrorMsg);
        }

        [Fact]
        public void GetSchemaTableReadsColumnsWithoutRows()
        {
            // Only the column layout of EMP is read, in table order; the rows are left out.
            DataTable schema = new DataAccessBase().GetSchemaTable("EMP", "lib");
            Assert.Equal(0, schema.Rows.Count);
            Assert.Equal(new[] { "EMPNO", "NAME", "PAY" }, new[] { schema.Columns[0].ColumnName, schema.Columns[1].ColumnName, schema.Columns[2].ColumnName });
        }

        [Fact]
        public void QueuedTransactionCommitsTogetherOrRollsBackAndLogs()
        {
            var db = new DataAccessBase();
            // With the last argument false, the insert is only queued, so 003 does not exist yet.
            // The next call passes true and runs the queue together with its own update.
            db.Transaction("INSERT INTO EMP VALUES (@E, @N, 1)", new IDataParameter[] { Param("@E", "003"), Param("@N", "Cat") }, false, "lib");
            Assert.Equal(0, Count("003"));
            // Gives 2 here: the queued insert and the update each touch one row.
            Assert.Equal(2, db.Transaction("UPDATE EMP SET PAY = 0 WHERE EMPNO IN ('001')", null, true, "lib"));
            Assert.Equal(1, Count("003"));

            string log = AppDomain.CurrentDomain.BaseDirectory + "\\DBErrLog.txt";
            // The log is emptied so that the checks below see only this test's entries.
            File.Delete(log);
            db.Transaction("INSERT INTO EMP VALUES ('004', 'Dan', 1)", null, false, "lib");
            // The queued 004 insert runs first, then the 001 insert breaks the primary key. The
            // call gives -1, 004 is rolled back with it, ErrorMsg holds the SQLite UNIQUE error,
            // and the failing statement is written to the log.
            Assert.Equal(-1, db.Transaction("INSERT INTO EMP VALUES ('001', 'Dup', 1)", null, true, "lib"));
            Assert.Equal(0, Count("004"));
            Assert.Contains("UNIQUE", db.ErrorMsg, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("INSERT INTO EMP VALUES ('001', 'Dup', 1)", File.ReadAllText(log));

            // In the array form, the delete of 002 succeeds but the insert into the missing table
            // fails, so the whole batch rolls back and 002 is still there.
            Assert.Equal(-1, db.Transaction("lib", new[] { "DELETE FROM EMP WHERE EMPNO='002'", "INSERT INTO NOPE VALUES (1)" }));
            Assert.Equal(1, Count("002"));

            // A parameter without a value is logged as blank.
            Assert.Equal(-1, db.Transaction("INSERT INTO NOPE VALUES (@X)", new IDataParameter[] { Param("@X", null) }, true, "lib"));
            Assert.Contains("@X = " + Environment.NewLine, File.ReadAllText(log));
        }

        [Fact]
        public void CommandsTheProviderRefusesReturnFailure()
        {
            // Mono.Data.Sqlite refuses CommandType.StoredProcedure while the command is built.
            var db = new DataAccessBase();
            var ps = new IDataParameter[] { Param("@E", "001") };
            // Each parameterised form gives null instead of throwing.
            Assert.Null(db.RunSQL("SELECT NAME FROM EMP WHERE EMPNO=@E", ps, "lib"));
            Assert.Null(db.RunSQL("SELECT NAME FROM EMP WHERE EMPNO=@E", "T", ps, "lib"));
            Assert.Null(db.RunProcedure("GET_EMP", ps, "lib"));
            Assert.Null(db.RunProcedure("GET_EMP", ps, "T", "lib"));
            int rows;
            db.RunProcedure("GET_EMP", null, "lib", out rows);
            // The out count is -1, and ErrorMsg holds the provider's exception message, which is
            // NotSupportedException's default text.
            Assert.Equal(-1, rows);
            Assert.Equal(new NotSupportedException().Message, db.ErrorMsg);
        }

        [Fact]
        public void LockedConnectionStringIsDecrypted()
        {
            // The "locked" connection reaches the same lib.db, since the count of 2 matches the
            // two rows made by the constructor.
            DataTable table = new DataAccessBase("locked").RunSQL("SELECT COUNT(*) AS N FROM EMP", "T", "locked");
            Assert.Equal(2L, Convert.ToInt64(table.Rows[0]["N"]));
        }

        [Fact]
        public void DataTransactionCommitsOnTheLastStatementAndRollsBackOnError()
        {
            string conn = "Data Source=" + DbFile;
            var trans = new DataTransaction(conn, "Mono.Data.Sqlite");
            // False queues the statement and true commits. After both updates the pay is 1 + 2 =
            // 3.
            Assert.True(trans.AddTransaction("UPDATE EMP SET PAY = 1 WHERE EMPNO='001'", false));
            Assert.True(trans.AddTransaction("UPDATE EMP SET PAY = 2 WHERE EMPNO='002'", true));
            Assert.Equal(3L, Convert.ToInt64(Scalar("SELECT SUM(PAY) FROM EMP")));

            trans = new DataTransaction(conn, "Mono.Data.Sqlite");
            Assert.True(trans.AddTransaction("UPDATE EMP SET PAY = 9", false));
            // The failing statement rolls back the PAY = 9 update queued before it, so the sum
            // stays 3.
            Assert.False(trans.AddTransaction("UPDATE NOPE SET X = 1", true));
            Assert.Equal(3L, Convert.ToInt64(Scalar("SELECT SUM(PAY) FROM EMP")));
            // The same object goes on in a new transaction.
            Assert.True(trans.AddTransaction("UPDATE EMP SET PAY = 5", true));
            trans.Dispose();
            Assert.Equal(10L, Convert.ToInt64(Scalar("SELECT SUM(PAY) FROM EMP")));
        }

        [Fact]
        public void GenerateSqlBuildsStatementsThatRun()
        {
            var ps = new IDataParameter[] { Param("@EMPNO", "005"), Param("@NAME", "Eve"), Param("@PAY", 7) };
            string insert = GenerateSQL.GenerateInsertSQL("EMP", ps);
            // Column names are the parameter names without "@", in parameter order.
            Assert.Equal("insert into EMP(EMPNO,NAME,PAY) values(@EMPNO,@NAME,@PAY)", insert);
            int rows;
            new DataAccessBase().RunSQL(insert, out rows, "lib", ps);
            Assert.Equal(1, rows);

            // With 1, PAY goes into the set list and EMPNO, the last parameter, forms the where
            // clause.
            string update = GenerateSQL.GenerateUpdateWhereSQL("EMP", new IDataParameter[] { Param("@PAY", 8), Param("@EMPNO", "005") }, 1);
            Assert.Equal("update EMP set  PAY = @PAY where EMPNO = @EMPNO ", update);

            // A name of the form "@column,operator" makes that comparison and keeps "@column" as the name.
            var range = Param("@PAY,>", 150);
            Assert.Equal("PAY > @PAY ", GenerateSQL.GenerateCondition(new IDataParameter[] { range }));
            Assert.Equal("@PAY", range.ParameterName);
            // The call above renamed range to "@PAY", and a plain name gives "=" (as the delete
            // below shows), so a new "@PAY,>" parameter is built to get ">" again.
            Assert.Equal("select NAME from EMP where PAY > @PAY  ", GenerateSQL.GenerateSelectSQL("EMP", "NAME", new IDataParameter[] { Param("@PAY,>", 150) }));
            Assert.Equal("delete from EMP where EMPNO = @EMPNO  ", GenerateSQL.GenerateDeleteSQL("EMP", new IDataParameter[] { Param("@EMPNO", "005") }));

            var cond = new[] { new FieldCondition("NAME", "=", "O'Neil", true), new FieldCondition("PAY", ">", "1", false) };
            // A quoted value has its apostrophe doubled (O'Neil becomes 'O''Neil'), an unquoted
            // value is copied as is, and the conditions are joined by "and".
            Assert.Equal(" NAME = 'O''Neil' and PAY > 1", GenerateSQL.GenerateCondition(cond));
        }

        [Fact]
        public void GenerateUpdateRunsOnTheOleDbStandInWithTheKeyLast()
        {
            // The program's database holds two EMPLOYEE rows, E01 and E02, read through the
            // "default" connection.
            ProgramRun.NewDatabase("INSERT INTO EMPLOYEE (EMPNO, EMPNAME, NETPAY) VALUES ('E01', 'Amy', 100), ('E02', 'Ben', 200)");
            var db = new DataAccessBase();
            DataTable table = db.RunSQL("SELECT EMPNAME, NETPAY, EMPNO FROM EMPLOYEE WHERE EMPNO = 'E01'", "EMPLOYEE", "default");
            // EMPNO is marked unique, and the generated where clause uses it as the key.
            table.Columns["EMPNO"].Unique = true;
            table.Rows[0]["EMPNAME"] = "Ann";
            table.Rows[0]["NETPAY"] = 150;

            string sql = null;
            DbParameter[] ps = GenerateSQL.GenerateUpdate("EMPLOYEE", table.Rows[0], "System.Data.OleDb", ref sql);
            Assert.Equal("update EMPLOYEE set  EMPNAME = @EMPNAME, NETPAY = @NETPAY, EMPNO = @EMPNO where EMPNO = @EMPNO ", sql);
            // @EMPNO appears twice because OLE DB binds parameters by position: one value is
            // needed for each placeholder, in the order the placeholders appear in the SQL.
            Assert.Equal(new[] { "@EMPNAME", "@NETPAY", "@EMPNO", "@EMPNO" }, ps.Select(p => p.ParameterName));
            int rows;
            db.RunSQL(sql, out rows, "default", ps);
            Assert.Equal(1, rows);
            // Only E01 changed, to Ann 150; E02 keeps Ben 200.
            Assert.Equal("E01 Ann 150;E02 Ben 200", string.Join(";", ProgramRun.Query("SELECT EMPNO, EMPNAME, NETPAY FROM EMPLOYEE ORDER BY EMPNO").Select(r => string.Join(" ", r))));
        }

        static int Count(string empNo)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM EMP WHERE EMPNO='" + empNo + "'"));
        }

        static object Scalar(string sql)
        {
            object value;
            new DataAccessBase().RunSQL(sql, "lib", out value);
            return value;
        }
    }
}
