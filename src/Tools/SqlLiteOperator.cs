/*
 * Wraps a single SQLite connection and one SQL statement for one use. The constructor stores the
 * file path and the query. init opens the connection, prepares the command and sets statu. Callers
 * check statu, add parameters, run the statement once and then call close. Failures are written to
 * the console and returned as false or null instead of being thrown.
 */
using System;
using System.Data.SQLite;
using System.Runtime.ExceptionServices;

namespace DorraBex.Tools {
    public class SqlLiteOperator {
        private SQLiteConnection conn;
        private SQLiteCommand cmd;
        private string filePath {
            get { return _filePath; }
            // The file name is appended to getDocumentDir() by plain string concatenation; no path
            // separator is added here.
            set { _filePath = OriginalTools.getDocumentDir() + value; }
        }
        public bool statu { get; set; }
        private string _filePath = "";
        private string sqlquery = "";
        public SqlLiteOperator(string file , string query) {
            filePath = file;
            sqlquery = query;
        }
        public void init() {
            try {
                conn = new SQLiteConnection("Data Source=" + filePath);
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlquery;
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
                // If opening fails, cmd may still be null, so callers must check statu before they
                // execute.
                statu = false;
                return;
            }
            statu = true;
        }
        public void addParameter(string name , object value) {
            // Before init has created a command, parameters are dropped without any error.
            if (cmd == null) return;
            cmd.Parameters.AddWithValue(name , value);
        }
        public bool ExecuteWithoutResult() {
            try {
                cmd.ExecuteNonQuery();
            } catch (Exception ex) { Console.WriteLine(ex.Message); return false; }
            return true;
        }
        public SQLiteDataReader ExecuteWithResult() {
            try {
                // The reader keeps the connection busy, so callers close the reader before calling
                // close, as AccountOperator does.
                return cmd.ExecuteReader();
            } catch (Exception ex) { Console.WriteLine(ex.Message); return null; }
        }
        public void close() {
            try {
                conn.Close();
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }
    }
}
