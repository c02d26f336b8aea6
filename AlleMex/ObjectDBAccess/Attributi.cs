using System;
using System.Windows.Forms;
using AlleMex.ObjectDBAccess;
namespace AlleMex.ObjectDBAccess
{
    /// <summary>
    /// Da applicare alle classi ereditate da DBObject.
    /// Specificare il secondo parametro così da poter creare tabelle
    /// di appoggio per relazioni N.m. In tal modo, si potrà creare 
    /// levando l'attributo dichiarato che la tabella non è relativa alla tipologia del
    /// proprio oggetto
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TabellaAttribute : Attribute
    {
        internal string NomeTabella = null;
        internal Type ClasseBase = null;
        internal bool Attiva = true;//I'oggetto è attivo, quindi di tipologia pubblica.
        /// <summary>
        /// attiva defaults to true, so a class is treated as active unless stated otherwise.
        /// </summary>
        public TabellaAttribute(string Tabella, bool attiva = true)
        {
            NomeTabella = Tabella;
            this.Attiva = attiva;
        }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ClasseAttribute : Attribute
    {
        internal string NomeClasse = null;

        /// <summary>
        /// An empty default name means none was given; callers must tell it apart from null.
        /// </summary>
        public ClasseAttribute(string Nome = "")
        {
            NomeClasse = Nome;
        }
    }
}
