/*
 * Handles the login button: it opens an ODBC connection from the "MySQL" connection string and
 * checks that both fields are filled in and that Utils.CheckIfUserNameExists finds the name. It
 * then queries tab_utente for a row whose name matches and whose password equals the hex digest
 * from Utils.encodePass. On a match it builds a UserObj from the row, serializes it to JSON and
 * passes it as the cookie user data to FormsAuthenticationUtil.SetAuthCookie, then redirects by
 * user type. Every other outcome, including exceptions, shows a message through the master page's
 * errorDiv, successDiv and lblError controls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SUAP
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            System.Data.Odbc.OdbcConnection conn = null;

            try
            {

                // The connection is opened before validation, so a database failure shows the
                // exception text even when the fields are empty.
                conn = new System.Data.Odbc.OdbcConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString);
                conn.Open();

                #region Validation

                if (String.IsNullOrEmpty(txtUserName.Text))
                {
                    ((HtmlGenericControl)(Master.FindControl("errorDiv"))).Visible = true;
                    ((HtmlGenericControl)(Master.FindControl("successDiv"))).Visible = false;
                    ((Label)(Master.FindControl("lblError"))).Text = "Immettere il nome utente!";
                    return;
                }
                if (String.IsNullOrEmpty(txtPassword.Text))
                {
                    ((HtmlGenericControl)(Master.FindControl("errorDiv"))).Visible = true;
                    ((HtmlGenericControl)(Master.FindControl("successDiv"))).Visible = false;
                    ((Label)(Master.FindControl("lblError"))).Text = "Immettere la password!";
                    return;
                }
                // CheckIfUserNameExists opens its own connection and returns 0 on any error, so a
                // failure there shows the same message as an unknown name. That message is
                // identical to the one for a wrong password.
                if (Utils.CheckIfUserNameExists(txtUserName.Text) == 0)
                {
                    ((HtmlGenericControl)(Master.FindControl("errorDiv"))).Visible = true;
                    ((HtmlGenericControl)(Master.FindControl("successDiv"))).Visible = false;
                    ((Label)(Master.FindControl("lblError"))).Text = "Nome utente o password non valida!";
                    return;
                }
                #endregion
                string sqlString = " SELECT user_id, user_name, user_password, user_email, user_type FROM tab_utente " +
                                   " WHERE user_name = ? " +
                                   " AND user_password = ?";
                System.Data.Odbc.OdbcCommand cmd = new System.Data.Odbc.OdbcCommand(sqlString, conn);
                // ODBC binds parameters by the position of each ?, not by name, so these two calls
                // must stay in the order of the placeholders in the SQL.
                cmd.Parameters.AddWithValue("@user_name", txtUserName.Text);
                // The stored password column must hold the same lowercase hex digest format that
                // encodePass produces, or no row ever matches.
                cmd.Parameters.AddWithValue("@user_password", Utils.encodePass(txtPassword.Text));

                System.Data.Odbc.OdbcDataReader myReader = cmd.ExecuteReader();

                string strIDUtente = string.Empty;
                string strNomeUtente = string.Empty;
                string strEmailUtente = string.Empty;
                string strTipoUtente = string.Empty;
                if (myReader.HasRows)
                {
                    // If several rows match, each pass overwrites the strings, so the last row
                    // wins. Index 2, the password, is read by the query but not kept.
                    while (myReader.Read())
                    {
                        strIDUtente = myReader[0].ToString();//id_utente
                        strNomeUtente = myReader[1].ToString();//nome_utente
                        strEmailUtente = myReader[3].ToString();//email
                        strTipoUtente = myReader[4].ToString();//tipo_utente
                    }
                    myReader.Close();
                    cmd.Dispose();


                    // Convert.ToInt32 throws on a non-numeric id or type, and the catch shows that
                    // message. Single quotes are stripped from the name and email before
                    // serialization.
                    SUAP.Library.Security.UserObj objUtente = new SUAP.Library.Security.UserObj(Convert.ToInt32(strIDUtente), strNomeUtente.Replace("'", ""), strEmailUtente.Replace("'", ""), Convert.ToInt32(strTipoUtente));
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    string userData = serializer.Serialize(objUtente);

                    // AttachRolesToUser in FormsAuthenticationUtil reads this user data as a
                    // comma-separated role list, so any change to the JSON format here has to be
                    // matched there.
                    SUAP.Library.Security.FormsAuthenticationUtil.SetAuthCookie(objUtente.UserName, userData, true);

                    RedirectByUserType(objUtente.UserType);

                }
                else
                {
                    ((HtmlGenericControl)(Master.FindControl("errorDiv"))).Visible = true;
                    ((HtmlGenericControl)(Master.FindControl("successDiv"))).Visible = false;
                    ((Label)(Master.FindControl("lblError"))).Text = "Nome utente o password non valida!";
                    return;
                }

            }
            catch (Exception _e)
            {
                ((HtmlGenericControl)(Master.FindControl("errorDiv"))).Visible = true;
                ((HtmlGenericControl)(Master.FindControl("successDiv"))).Visible = false;
                ((Label)(Master.FindControl("lblError"))).Text = _e.Message;
            }
            finally
            {
                // Runs on every path, including the early validation returns and the redirect,
                // which does not end the response.
                conn.Close();
            }

        }

        /// <summary>
        /// Maps 0, 1 and 2 to the three main pages. Any other value sets no redirect, and the login
        /// page simply renders again. Passing false skips ending the response, so no thread abort
        /// reaches the caller's catch.
        /// </summary>
        protected void RedirectByUserType(int userType)
        {
            //amministratore
            if (userType == 0)
            {
                Response.Redirect("~/AdminMainPage.aspx", false);
            }
            //gestore
            if (userType == 1)
            {
                Response.Redirect("~/GestoreMainPage.aspx", false);
            }
            //consorzio
            if (userType == 2)
            {
                Response.Redirect("~/ConsorzioMainPage.aspx", false);
            }

        }
    }
}
