/*
 * Checks DataAccessBase.RunProcedure against connection "maria" with MySqlConnector parameters: a
 * scalar function read into an out int, and a procedure's rows returned as a reader, a named
 * DataTable and a table added to a DataSet. It also checks the values left when the routine does
 * not exist. The constructor rebuilds the table and routines before every test.
 */
using System;
using System.Data;
using MySqlConnector;
using PELDERIX.Library.DataAccess;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>DataAccessBase.RunProcedure, all four forms, on PostgreSQL (connection "maria" of App.config).</summary>
    public class ProcedureTests
    {
        /// <summary>
        /// One batch drops and recreates proc_emp with pays 100, 200 and 300, plus a function
        /// counting pays above p_min and a procedure listing those rows; an empty ErrorMsg shows
        /// the batch ran.
        /// </summary>
        public ProcedureTests()
        {
            var db = new DataAccessBase();
            int rows;
            db.RunSQL("DROP TABLE IF EXISTS proc_emp; CREATE TABLE proc_emp (empno varchar(10), pay int);"
                + "INSERT INTO proc_emp VALUES ('001', 100), ('002', 200), ('003', 300);"
                + "CREATE OR REPLACE FUNCTION proc_count_above(p_min int) RETURNS int READS SQL DATA RETURN (SELECT COUNT(*) FROM proc_emp WHERE pay > p_min);"
                + "CREATE OR REPLACE PROCEDURE proc_emp_above(IN p_min int) SELECT * FROM proc_emp WHERE pay > p_min ORDER BY empno;",
                out rows, "maria");
            Assert.Equal("", db.ErrorMsg);
        }

        /// <summary>
        /// Both routines take one parameter named p_min.
        /// </summary>
        static IDataParameter[] Min(int value)
        {
            return new IDataParameter[] { new MySqlParameter("p_min", value) };
        }

        [Fact]
        public void ReturnValueIsReadBack()
        {
            int result;
            new DataAccessBase().RunProcedure("proc_count_above", Min(150), "maria", out result);
            // Pays above 150 are 200 and 300, so the count is 2.
            Assert.Equal(2, result);
        }

        [Fact]
        public void RowsComeBackAsReaderTableAndDataSet()
        {
            var db = new DataAccessBase();
            using (IDataReader reader = db.RunProcedure("proc_emp_above", Min(150), "maria"))
            {
                Assert.True(reader.Read());
                // Rows come back in empno order, so the first above 150 is 002.
                Assert.Equal("002", reader["empno"]);
            }
            DataTable table = db.RunProcedure("proc_emp_above", Min(250), "Above", "maria");
            Assert.Equal("Above", table.TableName);
            // Above 250 only 003 remains, in a table carrying the requested name.
            Assert.Equal("003", Assert.Single(table.Select())["empno"]);

            DataSet ds = new DataSet();
            db.RunProcedure("proc_emp_above", Min(0), ref ds, "All", "maria");
            Assert.Equal(3, ds.Tables["All"].Rows.Count);
        }

        [Fact]
        public void FailureLeavesDefaultsAndMessage()
        {
            var db = new DataAccessBase();
            int result;
            db.RunProcedure("proc_missing", Min(1), "maria", out result);
            // On failure the out value is -1 and ErrorMsg holds the error text.
            Assert.Equal(-1, result);
            Assert.NotEqual("", db.ErrorMsg);
            DataSet ds = new DataSet();
            db.RunProcedure("proc_missing", Min(1), ref ds, "T", "maria");
            // The ref DataSet is set to null rather than left as the empty one passed in.
            Assert.Null(ds);
        }
    }
}
