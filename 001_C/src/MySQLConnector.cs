/*
 * Registers an AutoCAD Lisp function that takes fourteen string arguments and uses them to connect
 * to a MySQL server. It first opens and closes a connection as a test, then inserts one row into
 * the named table with the local time. The integer it returns records how far the sequence got
 * before it returned or failed. Argument values are kept in static fields, so each call overwrites
 * what the previous call stored.
 */
using System;
using System.Data;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using MySql.Data.MySqlClient;

namespace VellaVo.ACADTools
{
    internal class MySQL
    {
        static string dbName = "sample_authorization";
        /// <summary>
        /// Starting connection string; the method rebuilds it from its arguments before opening any
        /// connection.
        /// </summary>
        static string myConnString = "Persist Security Info=False;database=" + dbName + ";server=localhost;user id=root;pwd="+"" + ";";

        /// <summary>
        /// These fields take arguments 0 to 13 in this order and keep the values from the most
        /// recent call.
        /// </summary>
        static string address = "";
        static string port = "";
        static string name = "";
        static string user = "";
        static string code = "";
        static string txtLoginName = "";
        static string txtWorkstation = "";
        static string txtCompany = "";
        static string txtSerialNumber = "";
        static string txtProduct = "";
        static string txtCADVersion = "";
        static string txtCADType = "";
        static string txtNote1 = "";
        static string txtNote2 = "";

        #region Authorization

        /// <summary>
        /// Returns 0 for a missing, miscounted or non-string argument, and 5 when the row is
        /// inserted; values from 1 to 4 mark the stage reached before an exception.
        /// </summary>
        [LispFunction("smGetAuthorization")]
        public int smGetAuthorization(ResultBuffer resBuf)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer rb = new ResultBuffer();
            int count = 0;
            // When the Lisp call passes no arguments, resBuf is null.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return count;
            }

            Array argsArray = resBuf.AsArray();

            // Exactly fourteen arguments are accepted; any other count returns 0 before any field
            // is changed.
            if (argsArray.Length < 14)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return count;
            }
            else if (14 < argsArray.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return count;
            }

            TypedValue[] listdata = resBuf.AsArray();
            for (int j = 0; j < 14; j++)
            {
                // Every argument must be Lisp text, so a number or a list in any position also
                // returns 0.
                if (listdata[j].TypeCode != (Int16)LispDataType.Text)
                {
                    ed.WriteMessage("\n; error. All arguments are not strings: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                    return count;
                }
            }
            try
            {
                // From here, count moves 1 to 5 as each stage is passed, and the catch block
                // returns the stage that was reached.
                count = 1;
                address = Convert.ToString(((TypedValue)argsArray.GetValue(0)).Value);
                port = Convert.ToString(((TypedValue)argsArray.GetValue(1)).Value);
                name = Convert.ToString(((TypedValue)argsArray.GetValue(2)).Value);
                user = Convert.ToString(((TypedValue)argsArray.GetValue(3)).Value);
                code = Convert.ToString(((TypedValue)argsArray.GetValue(4)).Value);
                txtLoginName = Convert.ToString(((TypedValue)argsArray.GetValue(5)).Value);
                txtWorkstation = Convert.ToString(((TypedValue)argsArray.GetValue(6)).Value);
                txtCompany = Convert.ToString(((TypedValue)argsArray.GetValue(7)).Value);
                txtSerialNumber = Convert.ToString(((TypedValue)argsArray.GetValue(8)).Value);
                txtProduct = Convert.ToString(((TypedValue)argsArray.GetValue(9)).Value);
                txtCADVersion = Convert.ToString(((TypedValue)argsArray.GetValue(10)).Value);
                txtCADType = Convert.ToString(((TypedValue)argsArray.GetValue(11)).Value);
                txtNote1 = Convert.ToString(((TypedValue)argsArray.GetValue(12)).Value);
                txtNote2 = Convert.ToString(((TypedValue)argsArray.GetValue(13)).Value);

                // The database name always comes from dbName; server, port, user and password come
                // from the arguments.
                myConnString = "Persist Security Info=False;database=" + dbName + ";server=" + address + ";port=" + port + ";user id=" + user + ";pwd=" + code + ";";

                MySqlConnection myConnection = new MySqlConnection(myConnString);
                string myInsertQuery = "SHOW TABLES";
                MySqlCommand myCommand = new MySqlCommand(myInsertQuery, myConnection);
                // This open serves as a connectivity test: count becomes 2 once it succeeds and 3
                // after the connection is closed again.
                myConnection.Open();
                count = 2;
                if(myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                    count = 3;
                }

                DateTime localDate = DateTime.Now;
                // Gives the local time as text, such as a four-digit year, month and day followed
                // by 24-hour time, for the dtEntered column.
                string formattedDateTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", localDate);

                // Doubles any backticks in the name, then wraps each dot-separated part in
                // backticks, so db.auth becomes `db`.`auth`.
                string tableName = "`" + string.Join("`.`", (name ?? "").Replace("`", "``").Split('.')) + "`";
                myInsertQuery = "INSERT INTO " + tableName + " (txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2, dtEntered) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)";
                object[] values = { txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2, formattedDateTime };
                count = 4;
                myCommand = new MySqlCommand(myInsertQuery, myConnection);
                // Binds @p0 to @p9 in the same order as values, which matches the column list in
                // the query.
                for (int i = 0; i < values.Length; i++)
                {
                    myCommand.Parameters.AddWithValue("@p" + i, values[i]);
                }
                
                // The connection is opened again because the test block closed it, and the reader
                // is closed before the connection.
                myConnection.Open();
                MySqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Close();
                myConnection.Close();
                count = 5;

            }
            catch (System.Exception es)
            {
                string errMsg = es.Message;

                // An exception returns the last stage reached, such as 1 when the connection
                // cannot open or 4 when the insert fails.
                return count;
            }

            return count;
        }

        #endregion

    }
}
