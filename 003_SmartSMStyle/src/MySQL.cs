/*
 * Exposes a LISP function that takes fourteen string arguments from the CAD command line. It
 * builds a MySQL connection from the first five and inserts the last nine, plus a local timestamp,
 * as one row into the table named by the third. Argument count and types are checked before any
 * connection is tried, and errors are written to the active editor. The returned integer records
 * how far the steps got, so a caller can tell a rejected argument list (0) from a failure while
 * connecting (1) or inserting (4), or a completed insert (5).
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Runtime;
using Bricscad.Windows;
using MySql.Data.MySqlClient;

namespace VellaVo.ACADTools
{
    /// <summary>
    /// Every field is static, so values from one call stay until a later call overwrites them.
    /// </summary>
    class MySQL
    {
        private static string dbName = "jdoe_authorization";
        /// <summary>
        /// Only an initial value; each call that passes validation rebuilds this string from its
        /// own arguments.
        /// </summary>
        private static string myConnString = "Persist Security Info=False;database=" + dbName + ";server=localhost;user id=root;pwd=;";
        private static string address = "";
        private static string port = "";
        private static string name = "";
        private static string user = "";
        private static string code = "";

        private static string txtLoginName = "";
        private static string txtWorkstation = "";
        private static string txtCompany = "";
        private static string txtSerialNumber = "";
        private static string txtProduct = "";
        private static string txtCADVersion = "";
        private static string txtCADType = "";
        private static string txtNote1 = "";
        private static string txtNote2 = "";


        /// <summary>
        /// Registered under this name so LISP code can call it, and the int goes back to LISP as
        /// the call's result.
        /// </summary>
        [LispFunction("smGetAuthorization")]
        public int smGetAuthorization(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer rb = new ResultBuffer();
            int ret = 0;

            // Checked before AsArray is called, since a null buffer has nothing to convert.
            if (null == resBuf)
            {
                ed.WriteMessage("\nError: too few arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return ret;
            }


            Array array = resBuf.AsArray();

            // Exactly 14 arguments are required; with 13 or 15 nothing is stored and 0 is
            // returned.
            if (array.Length < 14)
            {
                ed.WriteMessage("\nError: too few arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return ret;
            }

            if (14 < array.Length)
            {
                ed.WriteMessage("\nError: too many arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return ret;
            }

            TypedValue[] values = resBuf.AsArray();

            // A number or nil in any position returns 0 before any field is changed.
            for (int j = 0; j < 14; j++)
            {
                if (values[j].TypeCode != (int)LispDataType.Text)
                {
                    ed.WriteMessage("\nError. All arguments are not strings: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                    return ret;
                }
            }

            try
            {
                // ret is raised after each stage, and the catch returns it unchanged, so the
                // result marks the last stage reached: 1 means parsing or the first open failed,
                // and 4 means the insert stage was reached but failed.
                ret = 1;
                address = System.Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                port = System.Convert.ToString(((TypedValue)array.GetValue(1)).Value);
                name = System.Convert.ToString(((TypedValue)array.GetValue(2)).Value);
                user = System.Convert.ToString(((TypedValue)array.GetValue(3)).Value);
                code = System.Convert.ToString(((TypedValue)array.GetValue(4)).Value);

                txtLoginName = System.Convert.ToString(((TypedValue)array.GetValue(5)).Value);
                txtWorkstation = System.Convert.ToString(((TypedValue)array.GetValue(6)).Value);
                txtCompany = System.Convert.ToString(((TypedValue)array.GetValue(7)).Value);
                txtSerialNumber = System.Convert.ToString(((TypedValue)array.GetValue(8)).Value);
                txtProduct = System.Convert.ToString(((TypedValue)array.GetValue(9)).Value);
                txtCADVersion = System.Convert.ToString(((TypedValue)array.GetValue(10)).Value);
                txtCADType = System.Convert.ToString(((TypedValue)array.GetValue(11)).Value);
                txtNote1 = System.Convert.ToString(((TypedValue)array.GetValue(12)).Value);
                txtNote2 = System.Convert.ToString(((TypedValue)array.GetValue(13)).Value);

                // Built from the caller's address, port, user and password, while the database
                // name stays fixed.
                myConnString = "Persist Security Info=False;database=" + dbName + ";server=" + address + ";port=" + port + ";user id=" + user + ";pwd=" + code + ";";
                MySqlConnection conn = new MySqlConnection(myConnString);
                string sql = "SHOW TABLES";
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                // This first open only tests the connection; the SHOW TABLES command is never
                // executed.
                conn.Open();
                ret = 2;
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    // Closed here and opened again for the insert; ret stays 2 if Open returned
                    // without an Open state.
                    conn.Close();
                    ret = 3;
                }
                DateTime time = DateTime.Now;
                // Local time in a sortable 24-hour form, passed as a string for the dtEntered
                // column.
                string format = string.Format("{0:yyyy-MM-dd HH:mm:ss}", time);

                // A table name can't be a parameter, so it sits in backticks with any backtick
                // doubled: a name a`b becomes `a``b`, which keeps it one identifier. Column values
                // go through parameters instead.
                sql = "INSERT INTO `" + name.Replace("`", "``") + "` (txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2, dtEntered) VALUES (@txtLoginName, @txtWorkstation, @txtCompany, @txtSerialNumber, @txtProduct, @txtCADVersion, @txtCADType, @txtNote1, @txtNote2, @dtEntered)";
                ret = 4;
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@txtLoginName", txtLoginName);
                cmd.Parameters.AddWithValue("@txtWorkstation", txtWorkstation);
                cmd.Parameters.AddWithValue("@txtCompany", txtCompany);
                cmd.Parameters.AddWithValue("@txtSerialNumber", txtSerialNumber);
                cmd.Parameters.AddWithValue("@txtProduct", txtProduct);
                cmd.Parameters.AddWithValue("@txtCADVersion", txtCADVersion);
                cmd.Parameters.AddWithValue("@txtCADType", txtCADType);
                cmd.Parameters.AddWithValue("@txtNote1", txtNote1);
                cmd.Parameters.AddWithValue("@txtNote2", txtNote2);
                cmd.Parameters.AddWithValue("@dtEntered", format);
                conn.Open();
                // The insert runs through a reader that is closed at once; no rows are read.
                MySqlDataReader reader = cmd.ExecuteReader();
                reader.Close();
                conn.Close();
                ret = 5;
            }
            catch (System.Exception e)
            {
                // The message is only kept in a local and is not shown, so the caller sees just
                // the stage number.
                string s = e.Message;
                return ret;
            }

            return ret;
        }
    }
}
