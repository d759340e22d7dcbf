/*
 * Network settings: two fixed bounds for the server port, plus flags and addresses read from
 * environment variables. The variables are read once, when the class is first used, so changing a
 * variable later has no effect on a running program.
 */
using System;

namespace Tools.Enum
{
    /// <summary>
    /// Paramètres réseau : ports du serveur et adresses / comptes des sites distants,
    /// lus dans les variables d'environnement (vides par défaut)
    /// </summary>
    public static class NetworkTools
    {
        public const int PortServerMin = 9050;
        public const int PortServerMax = 9059;

        /// <summary>
        /// A flag is on only when its variable is exactly "1"; values such as "true" or "yes" leave
        /// it off.
        /// </summary>
        public static bool dev = Param("JUDO_DEV") == "1";
        public static bool FTPS_USED = Param("JUDO_FTPS_USED") == "1";

        public static string FTP_REAL_TIME_DATA_URL = Param("JUDO_FTP_REAL_TIME_DATA_URL");
        public static string FTP_REAL_TIME_DATA_HOST = Param("JUDO_FTP_REAL_TIME_DATA_HOST");
        public static string FTP_REAL_TIME_DATA_LOG = Param("JUDO_FTP_REAL_TIME_DATA_LOG");
        public static string FTPS_REAL_TIME_DATA_HOST = Param("JUDO_FTPS_REAL_TIME_DATA_HOST");
        public static string FTPS_REAL_TIME_DATA_LOG = Param("JUDO_FTPS_REAL_TIME_DATA_LOG");
        public static string FTPS_ROOT_DIR = Param("JUDO_FTPS_ROOT_DIR");
        public static string FTP_EJUDO_SUIVI_URL = Param("JUDO_FTP_EJUDO_SUIVI_URL");
        public static string FTP_EJUDO_SUIVI_LOG = Param("JUDO_FTP_EJUDO_SUIVI_LOG");
        public static string FTP_EJUDO_SUIVI_PASS = Param("JUDO_FTP_EJUDO_SUIVI_PASS");
        public static string HTTP_EJUDO_SUIVI_URL = Param("JUDO_HTTP_EJUDO_SUIVI_URL");
        public static string HTTP_SUIVI_URL = Param("JUDO_HTTP_SUIVI_URL");
        /// <summary>
        /// These fields are not readonly, so other code can overwrite them after they are read.
        /// </summary>
        public static string MelnerixApi_URL = Param("JUDO_API_URL");
        public static string MelnerixApiLogin_Admin = Param("JUDO_API_LOGIN");
        public static string MelnerixApiPassword_Admin = Param("JUDO_API_PASSWORD");

        private static string Param(string nom)
        {
            // An unset variable gives an empty string, so no field here starts out null.
            return Environment.GetEnvironmentVariable(nom) ?? "";
        }
    }
}
