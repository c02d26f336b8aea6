using System;
using System.Data;

namespace AlleMex.ObjectDBAccess
{
    /// <summary>
    /// Questa classe rapppresenta un filtro su di campo, vine utilizzata da i metodi read e delete per effettuare filtri MultiCampo.
    /// Andrebbe usata cattivo la lista di Filtri, ma per gusto personale è tornato Utile avere una classe rappresentante un Filtro.
    /// </summary>
    public class cFilter
    {
        /// <summary>
        /// Proprietà che ritorna il nome del campo sottoposto a Filtro.
        /// </summary>
        internal string NomeCampo
        {
            get;
            private set;
        }

        /// <summary>
        /// Proprietà che ritorna l'operatore sottoposto al campo per effettuare il filtro.
        /// </summary>
        internal string Operation
        {
            get;
            private set;
        }

        /// <summary>
        /// Proprietà che ritorna il valore sottoposto all'operazione e al campo per eseguire il filtro.
        /// </summary>
        internal object Valore
        {
            get;
            private set;
        }

        /// <summary>
        /// Costruttore che crea il filtro in questione.
        /// </summary>
        /// <param name="nomeCampo">Nome del campo su cui si effettua un filtro</param>
        /// <param name="operation">Operazione da eseguire in replazione al campo ed al valore</param>
        /// <param name="valore">Valore da utilizzarre per il filtro</param>
        public cFilter(string nomeCampo, string operation, object valore)
        {
            this.NomeCampo = nomeCampo;
            this.Operation = operation;
            this.Valore = valore;
        }
    }

    /// <summary>
    /// Attributo caratterizzante un Campo.
    /// Viene utilizzato per poter collegare un campo ad una colonna specificandone dimensione e descrizione,
    /// in caso diche il database non sia medesimo a quello da cui è stata creta la classe per effetturae il mapping, 
    /// Da questo attributo il framework puo ricavarsi le informazioni
    /// modificando il database e quindi aggiungendo, i campi dove neccesari.
    /// Si comincia a vedere la potenza del mapping, :).
    /// 
    /// L'utilizzo di questo attributo è richiesto per ogni campo su cui ci si vuole effettuare un mapping, per vedere un esempio
    /// e capirne il funzionamento analizzare una qualunque su delle classi del DBObject.
    /// 
    /// \code
    /// public class classtemp()
    /// { 
    /// . . . .
    /// [Campo( "nomeCampoSuTabella")]
    /// public Integer nomeCampo;
    /// }
    /// 
    /// \endcode
    /// 
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class CampoAttribute : Attribute
    {
        /// <summary>
        /// Variabile che conserva il nomed el campo su cui vine fatto il mapping.
        /// </summary>
        public string NomeCampo = "";

        /// <summary>
        /// The size is a short, so the value range is from -32768 to 32767.
        /// </summary>
        internal short _SizeCampo;

        /// <summary>
        /// Variabile che conserva la dimensione (efettiva del campo).
        /// E' quella che viene utilizzata per effettuare controlli sulla stringa sul campo.
        /// Questa proprietà viene utilizzata anche nel caso in cui bisogna effetturare la modifica al database di questo campo e
        /// si trati di applicazione Backoffice (architetture standalone).
        /// </summary>
        public short SizeCampo
        {
            get { return _SizeCampo; }
            set { _SizeCampo = value; }
        }

        internal string _DescrizioneCampo = "";
        /// <summary>
        /// Variabile in cui viene descritto il contendo informatico, della funzionalità del campo.
        /// MI è necessaria per il funzionamento della decodifica nonchè del linking dei campi.
        /// </summary>
        public string DescrizioneCampo
        {
            get { return _DescrizioneCampo; }
            set { _DescrizioneCampo = value; }
        }

        internal bool _NotNull = false;
        /// <summary>
        /// Indica se il campo è di tipo not null.
        /// </summary>
        public bool NotNull
        {
            get { return _NotNull; }
            set { _NotNull = value; }
        }

        /// <summary>
        /// Metodo costruttore, della classe Attributo.
        /// </summary>
        /// <param name="NomeCampo">Stringa rappresentante il campo su cui effettuare il Mapping.</param>
        public CampoAttribute(string NomeCampo)
        {
            this.NomeCampo = NomeCampo;
        }
    }

    internal class cCollegamento
    {
        private eTipoDato _TipoDatoSorgente = eTipoDato.Nessuno;

        internal object CampoSorgente
        {
            get { return _CampoSorgente; }
        }
        private object _CampoSorgente = "";

        internal string CampoDestinazione
        {
            get { return _CampoDestinazione; }
        }

        private string _CampoDestinazione = "";

        internal eTipoDato TipoDatoSorgente
        {
            get { return _TipoDatoSorgente; }
        }

        /// <summary>
        /// Stores a link from a source value of type tipoDatoSorgente to the name of a destination
        /// field. Both values are fixed once the object is built.
        /// </summary>
        internal cCollegamento(eTipoDato tipoDatoSorgente, object CampoS, string CampoD)
        {
            _TipoDatoSorgente = tipoDatoSorgente;
            _CampoSorgente = CampoS;
            _CampoDestinazione = CampoD;
        }
    }

    internal class cColonna
    {
        internal string Nome = "";
        internal Type Tipo;
        internal short Size;
        internal bool NotNull;

        internal cColonna()
        {
        }

        internal cColonna(string nome, Type tipo, short size,bool NotNull)
        {
            Nome = nome;
            Tipo = tipo;
            Size = size;
            this.NotNull = NotNull;
        }
    }

    /// <summary>
    /// A column description that also carries a value, used where a field must be passed together
    /// with its data.
    /// </summary>
    internal class cCampo: cColonna
    {
        internal object Valore;

        internal cCampo()
        {

        }

        internal cCampo(string nome, Type tipo, short size,bool NotNull): base(nome, tipo, size,NotNull)
        {
        }
    }

     /// <summary>
    /// Se inserito su una classe del dbobject
    /// disabilita tutte le funzioni del dbobject
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DisableClassAttribute : Attribute
    {
        /// <summary>
        /// Attiva is never set in this class, so it keeps its default value of false.
        /// </summary>
        internal bool Attiva;
        public DisableClassAttribute()
        {
        }
    }

    /// <summary>
    /// Se inserito su un campo di una classe del dbobject
    /// specifico di non voler copiare il campo
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class NoCopyFieldAttribute : Attribute
    {
        internal bool Attiva;
        public NoCopyFieldAttribute()
        {
        }
    }

    /// <summary>
    /// Se inserito sulla classe, serve per le gestiralzioni di extra, per specificare che non voglio
    /// utilizzare la classe come extra di una relazone 1-N 
    /// ma tratta come classe a se stante (3-N)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class Classe_Extra_RelazioneN_MAttribute : DisableClassAttribute
    {
        /// <summary>
        /// This attribute derives from DisableClassAttribute, so a check for DisableClassAttribute
        /// also matches classes that carry this one.
        /// </summary>
        public Classe_Extra_RelazioneN_MAttribute()
        {
        }
    }
}
