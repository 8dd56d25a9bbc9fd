/*
 * Extends the Firebird client's connection string builder so that both constructors fill in
 * default values after parsing any given string, and adds a boolean view of an Integrated Security
 * key.
 */
namespace Seagull.Data
{
    using System.Data.Common;

    using FirebirdSql.Data.FirebirdClient;

    public class FirebirdConnectionStringBuilder : FbConnectionStringBuilder
    {
        #region Constructors and Destructors

        public FirebirdConnectionStringBuilder()
        {
            // Defaults are applied after the base constructor, so values parsed from the string
            // take precedence.
            SetDefaultValues();
        }

        public FirebirdConnectionStringBuilder(string connectionString)
            : base(connectionString)
        {
            SetDefaultValues();
        }
        
        #endregion

        #region Public Properties

        public bool IntegratedSecurity
        {
            get
            {
                if (this.ContainsKey("Integrated Security"))
                {
                    bool integratedSecurity;
                    // A value that is not a string or does not parse gives false. bool.TryParse
                    // ignores case, so "True" and "true" both read as true.
                    bool.TryParse(this["Integrated Security"] as string, out integratedSecurity);
                    return integratedSecurity;
                }

                return false;
            }

            set
            {
                this["Integrated Security"] = value;
            }
        }

        #endregion

        #region Methods

        private void SetDefaultValues()
        {
            if (!this.ContainsKey("User ID"))
            {
                UserID = string.Empty;
            }

            if (!this.ContainsKey("Password"))
            {
                Password = string.Empty;
            }

            // A port of 0 is replaced with 3050, so a string without a port still gets an explicit
            // one.
            if (Port == 0)
            {
                Port = 3050;
            }

            if (string.IsNullOrEmpty(Database))
            {
                Database = string.Empty;
            }

            if (string.IsNullOrEmpty(DataSource))
            {
                DataSource = string.Empty;
            }

            // Role is always set to READER, overriding any role given in the connection string.
            Role = "READER";
        }
        #endregion
    }
}
