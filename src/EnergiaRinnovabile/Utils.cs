/*
 * Static database and password helpers. Each database method opens its own ODBC connection from
 * the "MySQL" connection string, runs one query and closes the connection in finally. The count
 * methods return how many rows in tab_utente, tab_anagrafica or tab_modalita_servizi match.
 * Because their catch blocks are empty, an error yields 0, the same as no match.
 * VerifiyDatabaseConnection reports failure as a returned string instead of throwing. encodePass
 * produces the password form that the login query compares against the stored column.
 */
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System;
using System.Data.Common;
using System.Configuration;
using System.Data.Odbc; 

namespace SUAP
{
    public class Utils
    {
        public Utils() { }

        /// <summary>
        /// Returns "ok" if the connection opens, otherwise the exception message. Callers must
        /// compare the string rather than catch.
        /// </summary>
        public static string VerifiyDatabaseConnection()
        {
            System.Data.Odbc.OdbcConnection conn = null;

            try
            {
                conn = new System.Data.Odbc.OdbcConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString);
                conn.Open();

            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                conn.Close();
            }
            return "ok";
        }

        /// <summary>
        /// Returns the count of rows with this name, normally 0 or 1. A value of 0 also comes back
        /// when any step throws, since the exception is discarded.
        /// </summary>
        public static int CheckIfUserNameExists(string username)
        {
            int result = 0;
            System.Data.Odbc.OdbcConnection conn = null;

            try
            {
                string sqlString = "SELECT Count(user_name) FROM tab_utente WHERE user_name = ?";

                conn = new System.Data.Odbc.OdbcConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString);
                conn.Open();

                System.Data.Odbc.OdbcCommand myCommand = new System.Data.Odbc.OdbcCommand(sqlString, conn);

                // The "@user_name" label is not used for matching under ODBC; the value binds to
                // the single ? by position.
                myCommand.Parameters.Add("@user_name", username);

                // ExecuteScalar yields the COUNT from the first column of the first row, and
                // Convert.ToInt32 turns it into the result.
                result = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Same as CheckIfUserNameExists, but counts names in tab_anagrafica. Errors likewise give
        /// 0.
        /// </summary>
        public static int CheckIfUserNameExistsAnagrafica(string username)
        {
            int result = 0;
            System.Data.Odbc.OdbcConnection conn = null;

            try
            {
                string sqlString = "SELECT Count(user_name) FROM tab_anagrafica WHERE user_name = ?";

                conn = new System.Data.Odbc.OdbcConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString);
                conn.Open();

                System.Data.Odbc.OdbcCommand myCommand = new System.Data.Odbc.OdbcCommand(sqlString, conn);

                myCommand.Parameters.Add("@user_name", username);

                result = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Counts rows matching both a comune and a gestore name. The arguments arrive as
        /// (username, comune), but they are bound in the reverse order below to follow the SQL.
        /// </summary>
        public static int CheckIfComuneExistsModalitaServizi(string username, string comune)
        {
            int result = 0;
            System.Data.Odbc.OdbcConnection conn = null;

            try
            {
                string sqlString = "SELECT Count(Comune) FROM tab_modalita_servizi WHERE Comune=? AND gestore_name = ?";

                conn = new System.Data.Odbc.OdbcConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString);
                conn.Open();

                System.Data.Odbc.OdbcCommand myCommand = new System.Data.Odbc.OdbcCommand(sqlString, conn);

                // The comune must be added first because Comune=? comes before gestore_name = ? in
                // the query.
                myCommand.Parameters.AddWithValue("@comune", comune);
                myCommand.Parameters.AddWithValue("@user_name", username);

                result = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with MD5 and writes each of the 16 digest bytes as two lowercase
        /// hex digits, giving a 32-character string.
        /// </summary>
        public static String encodePass(string sData)
        {
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] bs = System.Text.Encoding.UTF8.GetBytes(sData);
                bs = x.ComputeHash(bs);
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                foreach (byte b in bs)
                {
                    // The "x2" format pads each byte to two digits, so byte 10 becomes "0a" and
                    // byte 255 becomes "ff".
                    s.Append(b.ToString("x2"));
                }
                return s.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Encode" + ex.Message);
            }
        }
    }
}
