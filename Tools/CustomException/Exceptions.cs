using System;

namespace Tools.CustomException
{
    /// <summary>
    /// Fichier importé dont le format n'est pas celui attendu
    /// </summary>
    public class XmlFormatException : Exception
    {
        public XmlFormatException(string message) : base(message) { }
        public XmlFormatException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Connexion au serveur perdue
    /// </summary>
    public class ConnexionException : Exception
    {
        public ConnexionException(string message, Exception inner) : base(message, inner) { }
    }
}
