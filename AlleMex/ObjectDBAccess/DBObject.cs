using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Reflection;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security;
using System.Threading;

namespace AlleMex.ObjectDBAccess
{
    /// <summary>
    ///     Classe di base per ogni tipo di accesso a un database
    ///     Essa mette a disposizione dei metodi e delle proprietà per creare una connessione con qualsiasi
    ///     database
    ///     relazionale.
    /// </summary>
    public abstract class DBObject : INotifyPropertyChanged
    {
        // Numero di tentativi nel caso di conflito tentando di salvare immediatamente
        private int nTentativiPerConflitto = 3;
        [Obfuscation(Exclude = false, Feature = "-rename")]
        [Campo("Id", DescrizioneCampo = "Id (Codice Univoco Interno)", NotNull = true)]
        protected internal int _Id;
        /// <summary>
        /// This starts true, so a new instance counts as modified until a successful load, a save
        /// or a reset clears it.
        /// </summary>
        internal bool _Modificato = true;
        protected string _StringaDiConnessione = "";
        /// <summary>
        /// This is set only between StartTransazioneUnica and EndTransazioneUnica of an operation
        /// that owns it. While set, other operations on this instance reuse it and do not commit or
        /// close.
        /// </summary>
        private DbConnection Connessione;
        protected eTipoMessaggi _TipoMessaggi = eTipoMessaggi.Critici;
        private DbTransaction Transazione;
        private cTipoDatabase.eTipoDatabase _TipoDatabase;
        // Se il valore vale > 0 vuol dire che il caricamento e' partito dalla funzione
        // 'Carica(int Id)' però questo implica che il caricamento potrebbe esserci partito da un campo contenuto
        // a sua volta nella chiamata di 'Carica(int Id)' quindi verifico tramite il sistema di proteggere la classe
        // dalla chiamata di 'Carica(int Id)' nei campi figli della classe corrente..
        private int InCaricamento { get; set; }
        private object InCaricamentoQuesto { get; set; }
        private int InCopia { get; set; }
        private object InCopiaQuesto { get; set; }
        internal cErrori Errori { get; set; }
        private void Verifica_Start()
        {

        }
        private void Verifica_End()
        {

        }


        public virtual int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    // OnChanged is raised before the modified flag is set. Neither runs when the
                    // value is unchanged.
                    Changed();
                    Modified(this, "Id");
                }
            }
        }

        [SecurityCritical]
        private static void VincoliFree(Type Tipo, bool Stato)
        {
            // The value is stored in the AppDomain under the simple type name. It is shared by
            // every instance and thread, and two types with the same Name in different namespaces
            // share one entry.
            AppDomain.CurrentDomain.SetData(Tipo.Name + "VincoliFree", Stato);
        }
        private bool IsVincoliFree(Type Tipo)
        {
            try
            {
                // GetData returns null for a type never checked, and unboxing null to bool throws.
                // The catch logs debug error 1348 and returns false, so the first check for each
                // type always takes this path.
                return (bool)AppDomain.CurrentDomain.GetData(Tipo.Name + "VincoliFree");
            }
            catch (Exception ex)
            {
                Errori.Errore(1348, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        /// <summary>
        /// Called by CopiaTipo after all fields are copied, with the destination. Returning false
        /// makes the copy fail.
        /// </summary>
        public virtual bool PostCopia(DBObject Destinatario)
        {
            return true;
        }
        public virtual bool PostCaricamento()
        {
            return true;
        }
        public virtual bool PostSalvataggio()
        {
            return true;
        }
        public virtual bool PreSalvataggio(ref bool Cancel)
        {
            return true;
        }
        public virtual bool PreCancellazione()
        {
            return true;
        }
        public virtual bool PostCancellazione()
        {
            return true;
        }
        public virtual bool Modificato
        {
            get
            {
                return GetModificato(this, GetType());
            }

            internal set
            {
                SetModificato(value, this, GetType());
            }
        }
        /// <summary>
        /// Setting true, or passing OggettoCompleto false, touches only this object's flag. Setting
        /// false also clears the flags of base-type levels and of every object reached through 1-1,
        /// 1-N and N-M fields, recursively.
        /// </summary>
        private static bool SetModificato(bool Value, DBObject Oggetto, Type TipoCorrente, bool OggettoCompleto = true)
        {
            try
            {
                // il primo assegnamento scrive l'informazione della variabile privata
                Oggetto._Modificato = Value;
                // Se è true ho finito qui per tutti i campi sotto la variabile di booleana di chevo
                // inoltre se la sub-richiesta vuole settare la variabile booleana alle sue sotto-sotto condizioni non
                // devono essere localizzate tutte quelle sotto-sotto-sotto (cioè non voglio entrare nelle relazioni distribuite
                // nei campi oggetti)
                if (Value || OggettoCompleto == false)
                    return true;

                // Se esiste un Tipo base della classe (quindi sto considerando dei campi che non sono del Tipo
                // di classe che sono andato all'inizio a chiedere di verificare...
                if (TipoCorrente != null && TipoCorrente.BaseType != typeof(DBObject))
                {
                    Type TipoBase = TipoCorrente.BaseType;
                    if (SetModificato(Value, Oggetto, TipoBase) == false)
                        return false;
                }

                // prendo tutti i campi del tipo oggetto che devo localizzare
                foreach (FieldInfo Info in GetAttributi(TipoCorrente))
                {
                    var Attributi = Info.GetCustomAttributes(false);
                    if (Attributi == null || Attributi.Length == 0)
                        continue;

                    // Se il campo è eliminabile (non è private/protected dentro la sua classe)
                    if (IsValidoAttributo(Info, TipoCorrente) == false)
                        continue;


                    Object Attributo = null;

                    // Identifico inanzittutto se il campo è un campo di relazione 1-1, 1-N, o una N-N
                    // cerco se è un campo che ha al suo interno un attributo 'Relazione1_N'
                    if ((Attributo = ContieneTipo(Attributi, typeof(Relazione1_1Attribute))) != null)
                    {
                        DBObject Item = (DBObject)Info.GetValue(Oggetto);
                        if (Item != null)
                            Item.Modificato = Value;

                        
                    }
                    else if ((Attributo = ContieneTipo(Attributi, typeof(Relazione1_NAttribute))) != null)
                    {
                        ///
                        /// Localizzo un campo che ha il suo interno un attributo tipo 'Relazione1_NAttribute'
                        /// riguardante una relazione tra TABELLE
                        ///
                        if (SetModificato_Relazione1_N((Relazione1_NAttribute)Attributo, Info, Oggetto, Value) == false)
                            return false;
                    }
                    else if ((Attributo = ContieneTipo(Attributi, typeof(RelazioneN_MAttribute))) != null)
                    {
                        ///
                        /// Localizzo un campo che ha il suo interno un attributo tipo 'RelazioneN_MAttribute'
                        /// riguardante una relazione tra TABELLE
                        ///
                        if (SetModificato_RelazioneN_M((RelazioneN_MAttribute)Attributo, Info, Oggetto, Value) == false)
                            return false;
                    }
                }

                return true;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(134, Ex.ToString());
                return false;
            }
        }
        internal FieldInfo GetAttributo(Type TipoClasse, eTipoDato Tipo, string Nome)
        {
            try
            {
                // On exception this logs error 18 and returns null.
                return DB_Access.GetAttributoStatic(TipoClasse, Tipo, Nome);
            }
            catch (Exception Ex)
            {
                Errori.Errore(18, Ex.Message);
                return null;
            }
        }
        // la funzione è usata in caso di relazione 1_N dove c'è un oggetto 'Owner' Che di tipo '1'
        // che ha 'copie multiple' nelle azioni di SetModificato o GetModificato
        // es. Console -> Colorazioni[]
        //     Console - è l'owner
        //     Colorazioni - è un array di colorazioni
        // il programmatore esegue 
        /*
            Colorazioni = Contenitore=New CGContainer()
            Colorazioni.Contenitore.Add(ob_Colorazione1)   /// << questa riga assegna oggetti Colorazione1 di cui l'Owner ne è al corrente
                                                           /// << ma per ottenere l'output di modificato, non sono State modificate
                                                           /// << le Colorazioni e quindi occorre scorrere non solo le colorazioni
                                                           /// << ma anche il contenitore (una lista o dictionary nella quale ognuno di 
                                                           /// << quegli elementi, contiene il vero contenuto delle colorazioni
            Colorazioni.Contenitore.Add(ob_Colorazione2)
            Colorazioni.Contenitore.Add(ob_Colorazione3)
            Console.Colorazioni= Colorazioni.Contenitore.ToArray()
        */
        private static bool SetModificato_Relazione1_N(Relazione1_NAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto, bool Value)
        {
            try
            {
                var InfoSorgente = new FieldInfo[Relazione.ListaCollegamenti.Count];
                var InfoDestinazione = new FieldInfo[Relazione.ListaCollegamenti.Count];

                for (int nC = 0; nC < Relazione.ListaCollegamenti.Count; nC++)
                {
                    InfoSorgente[nC] = Oggetto.GetAttributo(Oggetto.GetType(), Relazione.ListaCollegamenti[nC].TipoDatoSorgente, (string)Relazione.ListaCollegamenti[nC].CampoSorgente);
                    InfoDestinazione[nC] = Oggetto.GetAttributo(Relazione.TipoDestinazione, eTipoDato.TD_Campo, Relazione.ListaCollegamenti[nC].CampoDestinazione);
                }

                // Verifica se l'oggetto che memorizza le modifiche nelle Sotteclassi è un 'IDBObject_Generici'
                if (InfoAttributo.FieldType.GetInterfaces().Contains(typeof(IDBObject_Generici)))
                {
                    // A null container field has no flag to set.
                    var Contenitore = (IDBObject_Generici)InfoAttributo.GetValue(Oggetto);
                    if (Contenitore != null)
                        Contenitore.Modificato = Value;
                }

                // An IDBObject_Generici container must also implement IList or IDictionary.
                // Otherwise error 136 is logged after its own flag has already been set.
                if (InfoAttributo.FieldType.GetInterface("IList") != null)
                {
                    // Vero campo che memorizza le modifiche
                    var Ogg = (IList)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg)
                            if (SetModificato(Value, item, item.GetType()) == false)
                                return false;
                }
                else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
                {
                    // Vero campo che memorizza le modifiche
                    var Ogg = (IDictionary)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg.Values)
                            if (SetModificato(Value, item, item.GetType()) == false)
                                return false;
                }
                else
                {
                    String Txt = "Come contenitore di una relazione 1-N deve essere usato una classe che implementi 'IList' o 'IDictionary'";
                    Oggetto.Errori.Errore(136, Txt);
                    return false;
                }
                return true;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(137, Ex.Message);
                return false;
            }
        }
        private static bool SetModificato_RelazioneN_M(RelazioneN_MAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto, bool Value)
        {
            // Gestione di tutti i tipi di lista che derivano da IList e che NON sono arrays
            try
            {
                if (InfoAttributo.FieldType.GetInterface("IList") != null)
                {
                    var Ogg = (IList)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg)
                            if (SetModificato(Value, item, item.GetType()) == false)
                                return false;
                }
                else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
                {
                    var Ogg = (IDictionary)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg.Values)
                            if (SetModificato(Value, item, item.GetType()) == false)
                                return false;
                }
                else
                {
                    String Txt = "Come contenitore di una relazione N_M deve essere usato una classe che implementi 'IList' o 'IDictionary'";
                    Oggetto.Errori.Errore(138, Txt);
                    return false;
                }
                return true;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(139, Ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Verifica se l'Oggetto e alcune sue sottoclassi sono stati modificati... (deve indicarme al massimo 3 livelli
        /// contando a partire da 'Oggetto') per: 
        ///  - la Proprietà stessa Modificato
        ///  - Il suo campo che definisce i campi stessi di un riferimento 1-1
        ///  - Il suo campo che definisce i campi stessi di un riferimento 1-N
        ///  - Il suo campo che definisce i campi stessi di un riferimento N-M
        /// ed eventuali campi che contengono oggetto di una qualunque delle relazioni prima dette
        /// </summary>
        /// <param name="Oggetto">
        /// Oggetto di cui verificare l'attuale stato di modifica
        /// </param>
        /// <param name="Tipo">
        /// Il tipo di deve trovare alcune parti
        /// </param>
        /// <returns>
        /// Stato di Modifica di nessuna, alcune sottoparti o l'intero oggetto
        /// </returns>
        private static bool GetModificato(DBObject Oggetto, Type Tipo)
        {
            try
            {
                // Verifica sulla proprietà stessa
                if (Oggetto._Modificato)
                    return true;

                Object Attributo;
                Type TipoCorrente = Tipo;

                // Verifica sui campi contenuti dalle sottoclassi... (Generalirzzazione)
                if (TipoCorrente != null && TipoCorrente.BaseType != typeof(DBObject))
                {
                    // Base-type fields are checked before this level's fields, and the first
                    // modified part found ends the search.
                    if (GetModificato(Oggetto, TipoCorrente.BaseType) == true)
                        return true;
                }

                // prendo tutti i campi del tipo oggetto che devo localizzare
                foreach (FieldInfo Info in GetAttributi(TipoCorrente))
                {
                    object[] Attributi;
                    try
                    {
                        Attributi = Info.GetCustomAttributes(false);
                    }
                    catch
                    {
                        // A field whose attributes cannot be loaded is treated as having none and
                        // is skipped.
                        continue;
                    }


                    if (Attributi == null || Attributi.Length == 0)
                        continue;

                    // Se il campo è eliminabile (non è private/protected dentro la sua classe)
                    if (IsValidoAttributo(Info, TipoCorrente) == false)
                        continue;


                    // Identifico inanzittutto se il campo è un campo di relazione 1-1, 1-N, o una N-N
                    // cerco se è un campo che ha al suo interno un attributo 'Relazione1_N'
                    if ((Attributo = ContieneTipo(Attributi, typeof(Relazione1_1Attribute))) != null)
                    {
                        ///
                        /// Localizzo un campo che ha il suo interno un attributo tipo 'Relazione1_1Attribute'
                        /// riguardante una relazione tra TABELLE
                        ///
                        DBObject Item = (DBObject)Info.GetValue(Oggetto);
                        if (Item != null)
                            if (Item.Modificato)
                                return true;
                    }
                    else if ((Attributo = ContieneTipo(Attributi, typeof(Relazione1_NAttribute))) != null)
                    {
                        ///
                        /// Localizzo un campo che ha il suo interno un attributo tipo 'Relazione1_NAttribute'
                        /// riguardante una relazione tra TABELLE
                        ///
                        if (GetModificato_Relazione1_N((Relazione1_NAttribute)Attributo, Info, Oggetto))
                            return true;
                    }
                    else if ((Attributo = ContieneTipo(Attributi, typeof(RelazioneN_MAttribute))) != null)
                    {
                        ///
                        /// Localizzo un campo che ha il suo interno un attributo tipo 'RelazioneN_MAttribute'
                        /// riguardante una relazione tra TABELLE
                        ///
                        if (GetModificato_RelazioneN_M((RelazioneN_MAttribute)Attributo, Info, Oggetto))
                            return true;
                    }

                }
                return false;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(128, Ex.ToString());
                return false;
            }
        }
        private static bool GetModificato_Relazione1_N(Relazione1_NAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto)
        {
            try
            {
                var InfoSorgente = new FieldInfo[Relazione.ListaCollegamenti.Count];
                var InfoDestinazione = new FieldInfo[Relazione.ListaCollegamenti.Count];

                for (int nC = 0; nC < Relazione.ListaCollegamenti.Count; nC++)
                {
                    InfoSorgente[nC] = Oggetto.GetAttributo(Oggetto.GetType(), Relazione.ListaCollegamenti[nC].TipoDatoSorgente, (string)Relazione.ListaCollegamenti[nC].CampoSorgente);
                    InfoDestinazione[nC] = Oggetto.GetAttributo(Relazione.TipoDestinazione, eTipoDato.TD_Campo, Relazione.ListaCollegamenti[nC].CampoDestinazione);
                }
                if (InfoAttributo.FieldType.GetInterfaces().Contains(typeof(IDBObject_Generici)))
                    if (((IDBObject_Generici)InfoAttributo.GetValue(Oggetto))?.Modificato == true)
                        return true;

                if (InfoAttributo.FieldType.GetInterface("IList") != null)
                {
                    var Ogg = (IList)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg)
                            if (item.Modificato)
                                return true;
                }
                else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
                {
                    var Ogg = (IDictionary)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg.Values)
                            if (item.Modificato)
                                return true;
                }
                else
                {
                    String Txt = "Come contenitore di una relazione 1-N deve essere usato una classe che implementi 'IList' o 'IDictionary'";
                    Oggetto.Errori.Errore(130, Txt);
                    return false;
                }

                return false;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(131, Ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Verifica se l'oggetto che rappresenta la realzione N-M tra 2 tabelle sia stata modificata
        /// </summary>
        /// 
        /// <param name="Relazione">
        /// attributo 'RelazioneN_MAttribute' contenuto nel campo ('InfoAttributo') dell'oggetto in questione
        /// </param>
        /// <param name="InfoAttributo">
        /// Campo di detto Oggetto che definisce i collegamenti N-M
        /// </param>
        /// <param name="Oggetto">
        /// Oggetto
        /// </param>
        /// <returns>
        /// Esito della verifica
        /// </returns>
        private static bool GetModificato_RelazioneN_M(RelazioneN_MAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto)
        {
            // Gestione di tutti i tipi di lista che derivano da IList e che NON sono arrays
            // Implicitamnete []
            try
            {
                if (InfoAttributo.FieldType.GetInterface("IList") != null)
                {
                    var Ogg = (IList)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg)
                            if (GetModificato(item, item.GetType()))
                                return true;
                }
                else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
                {
                    var Ogg = (IDictionary)InfoAttributo.GetValue(Oggetto);
                    if (Ogg != null)
                        foreach (DBObject item in Ogg.Values)
                            if (GetModificato(item, item.GetType()))
                                return true;
                }
                else
                {
                    String Txt = "Come contenitore di una relazione N_M deve essere usato una classe che implementi 'IList' o 'IDictionary'";
                    Oggetto.Errori.Errore(133, Txt);
                    return false;
                }
                return false;
            }
            catch (Exception Ex)
            {
                Oggetto.Errori.Errore(132, Ex.Message);
                return false;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        public event ModificaProprieta OnModifiedField;
        public void ClearEventModified()
        {
            // Only the declaring class can read the invocation list, so handlers are removed here
            // one at a time.
            if (OnModifiedField == null)
                return;
            foreach (Delegate item in OnModifiedField.GetInvocationList())
                this.OnModifiedField -= (ModificaProprieta)item;
        }
        public void Modified(DBObject sender = null, string PropertyName = "", bool TieneTraccia = true)
        {
            DBObject Mittente = sender == null ? this : sender;
            try
            {
                // The bool argument cannot bind to the DBObject parameter, so this resolves to the
                // private Modified(bool) of Mittente. That overload ignores the change while
                // Mittente is loading or copying.
                Mittente.Modified(TieneTraccia);
                Mittente.NotifyPropertyChanged(PropertyName);

                if (Mittente.OnModifiedField == null)
                    return;
                // Handlers run one by one through DynamicInvoke. An exception in one stops the
                // rest and is logged as error 140 on this instance, not on Mittente.
                foreach (ModificaProprieta item in Mittente.OnModifiedField.GetInvocationList())
                    item.DynamicInvoke(Mittente, PropertyName);

            }
            catch (Exception Ex)
            {
                Errori.Errore(140, Ex.Message);
            }
        }
        private void Modified(bool TieneTraccia = true)
        {
            // While a load or copy is in progress on this instance, the flag is left as it is, so
            // loaded or copied values do not count as changes.
            if (InCaricamento == 0 && InCopia == 0)
            {
                if (TieneTraccia)
                {
                    _Modificato = true;
                }
                else
                {
                    // Nel caso non voglia attivare la segnalazione di modifica ma nel frattempo
                    // c'era già un flag attivo non lo disattivo
                    // se era falso lo riscrivo falso
                    _Modificato = _Modificato;
                }
            }
        }
        public event Cambio OnChanged;
        private void Changed()
        {
            if (OnChanged != null)
                OnChanged(this, new EventArgs());
        }

        public string StringaDiConnessione
        {
            get { return _StringaDiConnessione; }
            set
            {
                // _TipoDatabase follows the connection string only when it changes through this
                // setter.
                if (_StringaDiConnessione != value)
                {
                    _StringaDiConnessione = value;
                    _TipoDatabase = cTipoDatabase.CalcolaTipoDataBase(_StringaDiConnessione);
                }
            }
        }
        public eTipoMessaggi TipoMessaggi
        {
            get { return _TipoMessaggi; }
            set
            {
                if (_TipoMessaggi != value)
                {
                    _TipoMessaggi = value;
                }
            }
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="stringaDiConnessione">
        /// Stringa che descrive la connessione al database dal quale si vuole caricare
        /// </param>
        public DBObject(string stringaDiConnessione = null, eTipoMessaggi tipoMessaggi = eTipoMessaggi.Nessuno)
        {
            // Creo un gestore di errori destinato a caricare errori per questo oggetto
            Errori = new cErrori(this);


            // Null or empty falls back to cSetup.StringaDiConnessione. The value is set through
            // the property, so _TipoDatabase is computed.
            if (string.IsNullOrEmpty(stringaDiConnessione))
                this.StringaDiConnessione = cSetup.StringaDiConnessione;
            else
                this.StringaDiConnessione = stringaDiConnessione;

            // Nessuno means "use the setup value", so it cannot be chosen explicitly here.
            if (tipoMessaggi == eTipoMessaggi.Nessuno)
                this._TipoMessaggi = cSetup.TipoMessaggi;
            else
                this._TipoMessaggi = tipoMessaggi;
        }


        // Una classe non può derivare dalla stessa lettura di una funzione map che sta in un'altra istanza a meno
        // che non lo diventi con un'istanza del tipo corrente.
        // Quindi, con queste funzioni si creano delle istanze di 'DBObject' poi 'cast' a 'X' per poter leggere
        // le funzioni 'public static'
        public static int GetNewId(string StringaDiConnessione, Type Tipo, string NomeCampo = "Id")
        {
            // This uses a new DB_Access without a connection or transaction, so the id is read
            // outside any transaction an instance holds.
            DB_Access DBAccess = new DB_Access(StringaDiConnessione, cSetup.TipoMessaggi, null, null);
            return DBAccess.GetNewId(Tipo, NomeCampo);
        }
        public static FieldInfo[] GetAttributi(Type Tipo)
        {
            // With Instance, this returns the fields declared on Tipo plus non-private inherited
            // ones. Private fields of base classes are not returned, which is why SetModificato
            // and GetModificato also recurse through BaseType. FlattenHierarchy affects only
            // static members.
            return Tipo.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy);
        }
        /// <summary>
        /// This scans the entry assembly for active DBObject subclasses. Esito moves down only to a
        /// type derived from the current Esito, so with two sibling subclasses the first met in
        /// GetTypes order is returned. With none, TipoBase itself is returned.
        /// </summary>
        public static Type GetSubclassOf(Type TipoBase)
        {
            var ListaTipi = Assembly.GetEntryAssembly().GetTypes();
            Type Esito = TipoBase;

            foreach (var tipo in ListaTipi)
            {
                if (tipo.IsClass == false || tipo.IsSubclassOf(typeof(DBObject)) == false || IsClasseAttiva(tipo) == false)
                    continue;

                if (tipo.IsSubclassOf(Esito))
                    Esito = tipo;


            }
            return Esito;
        }
        public static IList<Type> GetDBClass(bool SoloSuperClass)
        {
            IList<Type> Esito = new List<Type>();

            foreach (var tipo in Assembly.GetEntryAssembly().GetTypes())
            {
                if (tipo.IsClass == false || tipo.IsSubclassOf(typeof(DBObject)) == false || IsClasseAttiva(tipo) == false)
                    continue;

                //la verifica 'Contains serve alla similitudine di 'vista' sul database (definizione della
                // stessa tabella da entrambe le parti)
                if (Esito.Contains(tipo))
                    continue;

                Esito.Add(tipo);
            }

            // This keeps only the types that no other listed type derives from. For example,
            // active A, B : A and C : B give just C.
            if (SoloSuperClass)
            {
                IList<Type> ClassiDaEliminare = new List<Type>();
                foreach (Type ClasseDaEliminare in Esito)
                {
                    foreach (var Tipo in Esito)
                    {
                        if (ClasseDaEliminare.IsSubclassOf(Tipo))
                        {
                            if (!ClassiDaEliminare.Contains(Tipo))
                            {
                                ClassiDaEliminare.Add(Tipo);
                            }
                        }
                    }
                }
                foreach (Type ClasseDaEliminare in ClassiDaEliminare)
                {
                    Esito.Remove(ClasseDaEliminare);
                }
            }
            else
            {
                // Una classe che deriva da dbo.MioDBT_a e dbo.MioDBT_b
                // potrebbe avere dei record 'orfani' (non associati a nessuno dei due'..

                // aggiungere l'altra tabella mancante nelle gerarchie di derivazione..
                IList<Type> AntenatiDaAggiungere = new List<Type>();


                // per ogni classe
                foreach (var Tipo in Esito)
                {
                    // This adds, once, every ancestor between a listed type and DBObject that is
                    // not itself listed, whether active or not.
                    Type TipoPadre = Tipo.BaseType;
                    while (TipoPadre != typeof(DBObject))
                    {
                        if (!Esito.Contains(TipoPadre) && !AntenatiDaAggiungere.Contains(TipoPadre))
                        {
                            AntenatiDaAggiungere.Add(TipoPadre);
                        }
                        TipoPadre = TipoPadre.BaseType;
                    }
                }
                foreach (Type ClasseDaAggiungere in AntenatiDaAggiungere)
                {
                    Esito.Add(ClasseDaAggiungere);
                }
            }
            return Esito;
        }
        internal static bool IsClasseAttiva(Type Tipo)
        {
            // Non-DBObject types are never active. A DisableClass attribute, or a subclass of it,
            // disables the class whatever else is present. TabellaAttribute is matched only by
            // exact type, and the last one found wins.
            if (Tipo.IsClass && Tipo.IsSubclassOf(typeof(DBObject)))
            {
                bool Active = true;
                foreach (Attribute attribute in Tipo.GetCustomAttributes(false))
                {
                    if (attribute.GetType() == typeof(DisableClassAttribute) || attribute.GetType().IsSubclassOf(typeof(DisableClassAttribute)))
                        return false;
                    else if (attribute.GetType() == typeof(TabellaAttribute))
                        Active = ((TabellaAttribute)attribute).Attiva;
                }
                return Active;
            }
            return false;
        }
        internal static bool IsCampoAttivo(FieldInfo Info)
        {
            foreach (var item in Info.GetCustomAttributes(false))
            {
                // This matches NoCopyFieldAttribute by exact type only; a subclass of it does not
                // exclude the field.
                if (item.GetType() == typeof(NoCopyFieldAttribute))
                    return false;
            }
            return true;
        }
        internal static bool IsClasseExtra(Type Tipo)
        {
            if (Tipo.IsClass && Tipo.IsSubclassOf(typeof(DBObject)))
            {
                foreach (Attribute attribute in Tipo.GetCustomAttributes(false))
                {
                    if (attribute.GetType() == typeof(Classe_Extra_RelazioneN_MAttribute))
                        return true;
                }
                return false;
            }
            return false;
        }
        private bool InizializzaOperazione(string TipoOperazione, bool SoloClassiAttive = true)
        {
            // This clears the errors of any previous operation before the class check.
            Errori.Clear();
            // Verifica se la classe corrente è disabilitata per qualche ragione
            if (SoloClassiAttive && IsClasseAttiva(GetType()) == false)
            {
                string Txt = "Operazione NON consentita.";
                Txt += "\rSi sta cercando di " + TipoOperazione + " una istanza di una classe marchiata come 'Disable'.";
                Txt += "\rType='" + GetType().ToString() + "'";
                Errori.Errore(69, Txt);

                return false;
            }
            return true;
        }
        /// <summary>
        ///     Cancella l'istanza corrente del record, corrispondente alla
        ///     chiave data, dal datastore
        /// </summary>
        /// <param name="SoloClassiAttive">
        ///     Default=true, Questo parametro serve a stabilire se
        ///     effettuare eventuali cancellazioni in cascada di tabelle che derivano dalla stessa usando il
        ///     concetto di 'Disable' utilizzato per disabilitare le classi che identificano tabelle di backup.
        /// </param>
        /// <returns>
        ///     restituisce True se l'operazione è avvenuta con successo, altimenti false in caso di errori
        /// </returns>
        public bool Cancella(bool SoloClassiAttive = true)
        {
            try
            {
                if (VerificaCancellazione(SoloClassiAttive) == false)
                    return false;

                // TipoMessaggi is tested as a bit flag. With Richiesta set the user is asked, and
                // a No answer returns true.
                if ((TipoMessaggi & eTipoMessaggi.Richiesta) == eTipoMessaggi.Richiesta)
                {
                    var Risp = MessageBox.Show("Volete eliminare l'elemento selezionato?", "Informativa", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (Risp == DialogResult.Yes)
                        return Cancellazione(SoloClassiAttive);
                    else
                        return true;
                }
                else
                {
                    return Cancellazione(SoloClassiAttive);
                }
            }
            catch (Exception ex)
            {
                Errori.Errore(1369, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        /// <summary>
        ///     metodo statico che localizza un oggetto con il tipo dato e l'id dato e ne effettua la cancellazione
        /// </summary>
        /// <param name="Tipo">
        ///     Tipo di classe che deriva da DBObject
        /// </param>
        /// <param name="Id">
        ///     Id dell'elemento da Cancellare
        /// </param>
        /// <returns>
        ///     Risultato della transazione
        /// </returns>
        public static bool Cancella(Type Tipo, int Id)
        {
            object Ogg = null;
            try
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor on Tipo.
                // The optional parameters of the DBObject constructor do not count as one.
                Ogg = Activator.CreateInstance(Tipo);
                ((DBObject)Ogg)._StringaDiConnessione = cSetup.StringaDiConnessione;        // Inizializzo la connessine
                ((DBObject)Ogg).StartTransazioneUnica(true, cSetup._IsolationLevel);

                // For types that DB_Access.IsSemplice accepts, setting Id is enough to delete.
                // Other types are loaded first.
                bool Caricato = true;
                if (DB_Access.IsSemplice(((DBObject)Ogg).GetType()))
                    ((DBObject)Ogg).Id = Id;
                else
                    if ((Caricato = ((DBObject)Ogg).Carica(Id)) == false)
                        ((DBObject)Ogg).Id = Id;

                // Cancella runs the constraint check and, when the Richiesta bit is set, the
                // prompt. Answering No returns true, so the commit below still runs. An object that
                // cannot be loaded is deleted by Id through Cancellazione, in the same transaction.
                var Esito = Caricato ? ((DBObject)Ogg).Cancella(true) : ((DBObject)Ogg).Cancellazione(true);
                if (Esito)
                {
                    if (((DBObject)Ogg).Transazione != null)
                        ((DBObject)Ogg).Transazione.Commit();
                }
                else
                {
                    if (((DBObject)Ogg).Transazione != null)
                        ((DBObject)Ogg).Transazione.Rollback();
                }
                return Esito;
            }
            catch (Exception ex)
            {
                if (Ogg != null)
                    if (((DBObject)Ogg).Transazione != null)
                        ((DBObject)Ogg).Transazione.Rollback();

                // In a nested internal call the exception rises to the outer caller. Only the
                // outermost call logs it and returns false.
                if (DBObject_Utils.IsChiamataInterna())
                    throw;
                cSetup.Errore("DBObject", 1370, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
            finally
            {
                if (Ogg != null)
                    ((DBObject)Ogg).EndTransazioneUnica(true);
            }

        }
        public static bool Cancellazione(Type Tipo, int Id)
        {
            try
            {
                // Inizializzazione dell'oggetto 'Recordset'
                // This opens no outer transaction, so each Cancellazione owns its own. Neither the
                // constraint check nor the prompt is run.
                DBObject Ogg = (DBObject)Activator.CreateInstance(Tipo);
                Ogg._StringaDiConnessione = cSetup.StringaDiConnessione;        // Inizializzo la connessine

                if (DB_Access.IsSemplice(Tipo))
                    Ogg.Id = Id;
                else
                    if (Ogg.Carica(Id) == false)
                {
                    Ogg.Id = Id;
                    return Ogg.Cancellazione(true);
                }

                return Ogg.Cancellazione(true);
            }
            catch (Exception ex)
            {
                if (DBObject_Utils.IsChiamataInterna())
                    throw;
                cSetup.Errore("DBObject", 1370, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        public bool Cancellazione(bool SoloClassiAttive = true)
        {
            if (InizializzaOperazione("Cancellare", SoloClassiAttive) == false)
                return false;

            // This is true only when this instance has no open connection or transaction.
            // Otherwise another operation owns them, and commit, rollback and close are left to
            // it.
            bool GestiscoLaTransazione = Connessione == null && Transazione == null;
            try
            {
                StartTransazioneUnica(GestiscoLaTransazione, cSetup._IsolationLevel);
                var DBAccess = new DB_Access(StringaDiConnessione, TipoMessaggi, Connessione, Transazione) { Errori = Errori };
                var Esito = DBAccess.Cancellazione(this, GetType());

                if (Esito)
                {
                    if (GestiscoLaTransazione && Transazione != null)
                        Transazione.Commit();
                }
                else
                {
                    if (GestiscoLaTransazione && Transazione != null)
                        Transazione.Rollback();
                }
                return Esito;
            }
            catch (Exception ex)
            {
                if (GestiscoLaTransazione && Transazione != null)
                    Transazione.Rollback();
                Errori.Errore(1371, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
            finally
            {
                this.EndTransazioneUnica(GestiscoLaTransazione);
                Errori.VisualizzaErrori();
            }
        }
        /// <summary>
        /// Only inactive classes marked as N-M extra types may be loaded this way. An active class
        /// is refused with error 71 and pointed to Carica.
        /// </summary>
        public bool CaricaTypeExtra(int Id, Type TipoOggettoInRelazione, int IdOggettoInRelazione, string NomeTabellaPonte)
        {
            // Verifica se la classe corrente è disabilitata per qualche ragione che non sia 
            // quella di essere indicata come 'TipoOggettoExtra' una relazione N_M
            if (IsClasseAttiva(GetType()) == false)
            {
                if (IsClasseExtra(GetType()) == false)
                {
                    string Txt = "Operazione NON consentita.";
                    Txt += "\rSi sta cercando di caricare una istanza di una classe marchiata come 'Disable'.";
                    Txt += "\rType='" + GetType().ToString() + "'";
                    Errori.Errore(70, Txt);
                    return false;
                }
            }
            else
            {
                string Txt = "Operazione NON consentita.";
                Txt += "\rSi sta cercando di caricare una istanza di una classe non usata come 'TipoOggettoExtra' in una Relazione N_M.";
                Txt += "\rUsare la funzione menbro 'Carica(int Id)";
                Txt += "\rType='" + GetType().ToString() + "'";
                Errori.Errore(71, Txt);
                return false;
            }

            // Errors are cleared only after the checks, so error 70 or 71 above is kept for the
            // caller.
            Errori.Clear();

            try
            {
                // No transaction is opened here. DB_Access gets whatever connection and
                // transaction this instance holds, possibly none.
                var DBAccess = new DB_Access(StringaDiConnessione, TipoMessaggi, Connessione, Transazione) { Errori = Errori };
                if (DBAccess.CaricaTypeExtra(this, Id, TipoOggettoInRelazione, IdOggettoInRelazione, NomeTabellaPonte) == true)
                {
                    // Indico che la classe è caricata al 100%
                    _Modificato = false;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Errori.Errore(1372, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Carica(int Id)
        {
            if (InizializzaOperazione("Caricamento") == false)
                return false;
            bool Esito = true;
            DB_Access DBAccess = null;

            // verifica se la connessione è stata chiusa. se è chiusa ne apro una nuova e in tal caso cmq chiudo
            // la connessione a fine funzione,(lasciata aperta da chiamante per altri usi)
            bool GestiscoLaTransazione = Connessione == null && Transazione == null;

            // inizio della fase di verifica
            Verifica_Start();
            try
            {
                // This must pair with the decrement in the finally block. The early return above
                // the try happens before it, so no decrement is needed there.
                InCaricamento++;
                InCaricamentoQuesto = this;

                // Verifica se la classe corrente è disabilitata per qualche ragione
                if ((Esito = IsClasseAttiva(GetType())) == false)
                {
                    string Testo = "Operazione NON consentita.";
                    if (IsClasseExtra(GetType()))
                    {
                        Testo += "\rSi sta cercando di caricare una istanza di una classe usata come 'TipoOggettoExtra' in una Relazione N_M.";
                        Testo += "\rUsare la funzione menbro 'CaricaTypeExtra(..)";
                    }
                    else
                    {
                        Testo += "\rSi sta cercando di caricare una istanza di una classe marchiata come 'Disable'.";
                    }
                    Testo += "\rType='" + GetType().ToString() + "'";
                    Errori.Errore(72, Testo);
                    return false;
                }

                // Incializzo la connessione e apro una transazione di livello base
                StartTransazioneUnica(GestiscoLaTransazione, cSetup._IsolationLevel);
                DBAccess = new DB_Access(StringaDiConnessione, TipoMessaggi, Connessione, Transazione) { Errori = Errori };
                if ((Esito = DBAccess.Carica(this, Id, GetType())) == false)
                {
                    if (GestiscoLaTransazione && Transazione != null)
                        Transazione.Rollback();

                    // Rollback happens only when this call owns the transaction; a caller's
                    // transaction is left for the caller to end.
                    return false;
                }

                if (GestiscoLaTransazione && Transazione != null)
                    Transazione.Commit();

                return true;
            }
            catch (Exception ex)
            {
                if (GestiscoLaTransazione && Transazione != null)
                    Transazione.Rollback();

                Errori.Errore(1373, ex.ToString(), eTipoMessaggi.Debug);
                Esito = false;
                return false;
            }
            finally
            {
                EndTransazioneUnica(GestiscoLaTransazione);

                Errori.VisualizzaErrori();

                // fine della fase di verifica
                Verifica_End();

                // Forzo lo stato di modificato a falso, se il caricamento è andato a buon fine 
                // NOTA: la funzione 'SetModificato' non puo essere usata perchè porrebbe l'esito inverso
                // all'oggetto 'Modificato' ... cioè 'Carico=false'
                if (Esito)
                    _Modificato = false;

                InCaricamento--;
                // This keeps the counter from going negative if it was already at zero.
                if (InCaricamento < 0)
                    InCaricamento = 0;
            }
        }
        /// <summary>
        /// This always saves with ForceSave true and SalvataggioCompleto true. Aggiornare and
        /// VerificaEsistenza are passed through.
        /// </summary>
        public bool SalvaColpletamente(bool Aggiornare = false, bool VerificaEsistenza = true)
        {
            try
            {
                Errori.Clear();
                // eseguo la NON verifica che lo stato sia stato modificato.. (BypassModified=Vero)
                // EsisteNelDatabase='false'; forza l'inserimento
                // EsisteNelDatabase='true'; forza l'aggiornamento
                // Inoltre mi dice quale dei due istruzioni andrebbe a eseguire nell'esatto contesto corrente (cioè
                // salvataggio locale di una connesssione aperta)
                return Salva(Aggiornare, true, VerificaEsistenza, true);
            }
            catch (Exception ex)
            {
                Errori.Errore(1395, ex.Message, eTipoMessaggi.Debug);
                return false;
            }
            finally
            {
                // Errors collected in cSetup are shown only when the message level is exactly
                // Debug or Tutti.
                if (!string.IsNullOrEmpty(cSetup.StringaErrori))
                    if (cSetup.TipoMessaggi == eTipoMessaggi.Debug || cSetup.TipoMessaggi == eTipoMessaggi.Tutti)
                        MessageBox.Show(cSetup.StringaErrori);
            }
        }
        /// <summary>
        /// Cerca di salvare l'istanza dell'oggetto corrente nel database
        /// </summary>
        public bool Salva(bool? ForceSave = null)
        {
            // Se non è assegnata qualcosa la assegno io....
            ForceSave = ForceSave ?? !cSetup.SalvaSoloModifiche;

            // la prima verifica avviene di seguito... verifica se l'oggetto è stato caricato da 
            // qualche parte oppure è da salvare.. han seeconda a flag indica il tipo di operazione di salvataggio...
            Verifica_Start();
            try
            {
                Errori.Clear();
                // This is an ordinary save: Aggiornare and VerificaEsistenza true,
                // SalvataggioCompleto false.
                return Salva(true, ForceSave.Value, true, false);
            }
            catch (Exception ex)
            {
                Errori.Errore(10000, ex.Message, eTipoMessaggi.Critici);
                return false;
            }
            finally
            {
                Errori.VisualizzaErrori();
                Verifica_End();
            }
        }
        private bool Salva(bool Aggiornare, bool ForceSave, bool VerificaEsistenza, bool SalvataggioCompleto)
        {
            string Txt;
            try
            {
                // Verifica tramite una serie di file sullo stato locale di attivazione/disattivazione se il programma
                // può girare OppureNo
                // ATTENZIONE: questa è una 'cazzata' in quanto bypassabile, serve a indicare all'utente se è opportuno
                // comperare una licenza (in modo che il database non venga danneggiato errantemente dal programma
                // o comunque se c'è stata una scadenza non erano stati comprati ne upgrade ne licenze proprio per
                // evitare contenziosi futuri di supporto..
                if (cGlobaleBase.IsReadOnly() || cGlobaleBase.IsScaduto())
                {
                    Txt = "Operazione NON consentita.";

                    if (cGlobaleBase.IsScaduto())
                    {
                        Txt += "\r\rProgramma in modalità 'SOLA LETTURA'.";
                        Txt += "\r\rSi sta utilizzando un Programma che presenta date non coerenti con i termini contrattuali di utilizzo del programma";
                    }
                    else
                    {
                        Txt += "\r\rDatabase 'A SOLA LETTURA'.";
                        Txt += "\r\rSi sta utilizzando un Archivio che presenta date non coerenti con i termini contrattuali di utilizzo del programma";
                    }
                    Txt += "\r\rPer risolvere il problema contattare il Fornitore";
                    Errori.Errore(73, Txt);
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception from these checks also blocks the save, with error 75.
                Txt = "Operazione NON consentita." +
                      "\rSi è verificato un errore generico nella verifica della coerenza delle " +
                      "'Date' dell'elemento che si vuol salvare con i termini contrattuali di utilizzo del programma";
                Errori.Errore(75, Txt);
                return false;
            }


            // Verifica se la classe corrente è disabilitata per qualche ragione
            if (InizializzaOperazione("Salvare") == false)
                return false;

            // This is decided once, before the loop. EndTransazioneUnica clears both fields after
            // each owned attempt, so the condition still holds on the next pass. When the caller
            // supplied the connection or transaction, this method neither commits nor rolls back,
            // and every retry runs inside the caller's transaction.
            bool GestiscoLaTransazione = Connessione == null && Transazione == null;

            // The post-increment in the condition allows exactly nTentativiPerConflitto attempts.
            // With 3, the test sees 1, 2 and 3, so inside the body nTentativo is 2, 3 and 4 on the
            // three passes.
            for (int nTentativo = 1; nTentativo++ <= nTentativiPerConflitto; /*NOP*/)
            {
                try
                {
                    StartTransazioneUnica(GestiscoLaTransazione, cSetup._IsolationLevel);
                    var DBAccess = new DB_Access(StringaDiConnessione, TipoMessaggi, Connessione, Transazione) { Errori = Errori };
                    var Esito = DBAccess.Salva(this, GetType(), Aggiornare, ForceSave, VerificaEsistenza, SalvataggioCompleto);

                    if (Esito)
                    {
                        // Only this object's own flag is cleared here.
                        _Modificato = false;
                        if (GestiscoLaTransazione && Transazione != null)
                            Transazione.Commit();
                    }
                    else
                    {
                        if (GestiscoLaTransazione && Transazione != null)
                            Transazione.Rollback();
                    }




                    return Esito;
                }
                catch (Exception Ex)
                {
                    if (GestiscoLaTransazione && Transazione != null)
                        Transazione.Rollback();

                    // Only an exception of exactly this type is retried. Any other exception,
                    // including a subclass of it, ends the save at once with error 3.
                    if (Ex.GetType() != typeof(ConflittoEqualIDException))
                    {
                        Errori.Errore(3, Ex.Message);
                        return false;
                    }

                    // Because nTentativo is already one ahead, this is true on the last pass (4 >
                    // 3 with three attempts). The final conflict is reported without a further
                    // wait.
                    if (nTentativo > nTentativiPerConflitto)
                    {
                        Txt = "Si è tentato di duplicare la chiave primaria 'Id' per un oggetto:'" + GetType().Name + "'";
                        Txt += "\nCausa probabile: Un altro utente sta tentando contemporaneamente di salvare lo stesso tipo di oggetto";
                        Errori.Errore(47, Txt);
                        return false;
                    }
                    else
                    {
                        // Aspetto 100 millisecondi ... se ha causato il conflitto qualcun'altro sta 
                        // inserendo un dato in tabella con la stessa chiave primaria, quindi è possibile
                        // che dopo il tempo di attesa esso abbia finito già tutto.. se ciò fosse ritento 
                        // il salvataggio
                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    // This runs on every pass, including after the return inside the try. Each
                    // retry therefore starts from a closed connection and opens a new one with a
                    // new transaction.
                    EndTransazioneUnica(GestiscoLaTransazione);
                }
            }
            return false;
        }
        private bool InizializzaConnessione()
        {
            try
            {
                return DB_AccessBase.InizializzaConnessione(_StringaDiConnessione, ref Connessione);
            }
            catch (Exception ex)
            {
                Errori.Errore(42, ex.Message);
                return false;
            }
        }
        private bool StartTransazioneUnica(bool GestiscoTransazione, IsolationLevel? LivelloIsolamento = null)
        {
            // Se gestiso la transazione assegno una adeguata connessione e inizializzo una transazione di 
            // livello base
            if (! GestiscoTransazione)
                return true;

            try
            {
                InizializzaConnessione();
                if (Connessione.State != ConnectionState.Open)
                    Connessione.Open();


                // A null level lets the provider use its default isolation level.
                if (LivelloIsolamento == null)
                    Transazione = Connessione.BeginTransaction();
                else
                    Transazione = Connessione.BeginTransaction(LivelloIsolamento.Value);

                return true;
            }
            catch (Exception)
            {
                // Any failure is swallowed and reported only through the return value.
                return false;
            }
        }

        private bool EndTransazioneUnica(bool GestiscoTransazione)
        {
            if (!GestiscoTransazione)
                return true;
            try
            {
                if (Connessione != null)
                    Connessione.Close();

                // Both fields must end up null, because the next operation on this instance
                // decides ownership from them.
                Connessione = null;

                if (Transazione != null)
                {
                    Transazione.Dispose();
                    Transazione = null;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VerificaCancellazione(bool SoloClassiAttive = true)
        {
            // Se sono andato in ricorsione non ripeto il check in quanto il record è popolato...
            if (IsVincoliFree(GetType()))
                return true;

            try
            {
                if (InizializzaOperazione("Cancellare", SoloClassiAttive) == false)
                    return false;

                var DBAccess = new DB_Access(StringaDiConnessione, TipoMessaggi, Connessione, Transazione) { Errori = Errori };
                // This starts true and is passed by reference. Whatever DB_Access leaves in it
                // becomes the stored flag for the type, not the SoloClassiAttive argument and not
                // Esito.
                bool _SoloClassiAttive = true;
                var Esito = DBAccess.VerificaCancellazione(this, ref _SoloClassiAttive);
                VincoliFree(GetType(), _SoloClassiAttive);
                return Esito;

            }
            catch (Exception ex)
            {
                Errori.Errore(1375, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        /// <summary>
        /// La funzione indica se nell'elenco indicato dal parametro c'è un oggetto il cui tipo è quello richiesto
        /// </summary>
        /// <param name="Vettore">
        /// Array di Attributi da confrontare
        /// </param>
        /// <param name="tipo">
        /// Tipo dell'attributo che si vuole localizzare tra quelli elencati in 'Vettore'
        /// </param>
        /// <returns>
        /// L'attributo dell'Array corrispondenza al tipo cercato, o nothing/null se non trovato
        /// </returns>
        internal static object ContieneTipo(object[] Vettore, Type tipo)
        {
            // This returns the first match in attribute order, and subclasses of tipo match too.
            foreach (object I in Vettore)
            {
                if (I.GetType() == tipo || I.GetType().IsSubclassOf(tipo))
                    return I;
            }
            return null;
        }
        internal static bool IsValidoAttributo(FieldInfo Attributo, Type Tipo)
        {
            try
            {
                // Determino se il campo deve essere controllato, ovvero non è una cosa che sta
                // nelle sottoclassi 
                if (Attributo.DeclaringType != Tipo && Attributo.DeclaringType != typeof(DBObject))
                    return false;

                // Verifica aggiuntiva:
                // Verifica se un campo 'Delegate' o 'Event' dichiarato in una classe di grado superiore viene
                // rinominato con il nome di una omonima di una classe di grado inferiore.
                //
                // Perchè:
                // questo perchè la classe di grado superiore diviene 'istanziabile' in quanto eredita della classe
                // di grado inferiore e non c'è modo di verificarlo dentro la funzione 'IsValidoAttributo'
                if (Attributo.DeclaringType == typeof(DBObject))
                {
                    foreach (FieldInfo f in GetAttributi(Tipo))
                        if (Attributo.Name == f.Name && Attributo.DeclaringType != f.DeclaringType)
                            return false;
                    return true;
                }

                // verifica se l'attributo è un delegato
                for (Type T = Attributo.FieldType.BaseType; T != null; T = T.BaseType)
                {
                    if (T == typeof(Delegate))
                        return false;
                }

                // Tutti gli altri tipi

                return true;
            }
            catch (Exception ex)
            {
                int Key = 1376;
                string Txt = ex.ToString();
                // Unlike most helpers here, this throws instead of returning false, with 1376
                // prefixed to the message.
                throw new Exception(Key.ToString() + " - " + Txt);
            }
        }

        /// <summary>
        /// Copia il campo di una istanza (Oggetto) nella istanza corrente
        /// </summary>
        /// 
        /// <param name="Oggetto">
        /// Istanza di cui eseguire la copia dei campi
        /// </param>
        /// 
        /// <param name="ResetDestinationModifiedProperty">
        /// Se 'True' resetta il flag 'Modificato' dell'oggetto destinazione che in questa funzione equivale a' this'
        /// questo per evitare salvataggi a valanga in strutture di oggetti che vengono copiati in altri oggetti
        /// interlacciati tra loro
        /// </param>
        /// 
        /// <remarks>
        /// Se l'oggetto è una lista di sottoelementi che derivano da DBObject vengono fatte le copie di quest'ultimi..
        /// 
        /// usare 'Posta copia' per implementazione aggiuntive..
        /// </remarks>
        /// <returns>
        /// Esito della copia
        /// </returns>
        public bool CopiaIn(DBObject Oggetto, bool ResetDestinationModifiedProperty = false)
        {
            try
            {
                // Copying an object into itself does nothing.
                if (Equals(Oggetto))
                    return true;

                Errori.Clear();
                // Raising InCopia on this instance makes its own Modified calls ignore changes for
                // the duration of the copy.
                InCopia++;
                InCopiaQuesto = this;
                // This is set through the field, so the destination's _TipoDatabase is not
                // recomputed.
                Oggetto._StringaDiConnessione = _StringaDiConnessione;

                if (Copia(this, Oggetto))
                {
                    //Questo verifica permette di resettare lo stato del flag
                    if (ResetDestinationModifiedProperty)
                        Oggetto.Modificato = false;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                string txt = "Si è verificata una eccezione durante la copia di un oggetto." +
                             "\rEseguire l'override della funzione 'public bool CopiaIn(DBObject Oggetto)' per il tipo '" + GetType()?.ToString() + "'";
                Errori.Errore(77, txt);
                return false;
            }
            finally
            {
                // The early return at the top skips the increment; this guard keeps the counter
                // from going below zero in that case.
                if (InCopia > 0)
                    InCopia--;

                Errori.VisualizzaErrori();
            }
        }
        /// <summary>
        /// Funzione di Copia... fa una operazione di 'memberwise Copy' ma copia in profondità in quanto
        /// scorre anche le proprietà che derivano per qualunque motivo da DBObject che implementi il metodo di copia...
        /// Esiste un meccanismo che esclude i membri della classe che hanno allegato 'NoCopyFieldAttribute'
        /// </summary>
        /// <param name="Sorgente">Sorgente</param>
        /// <param name="Destinazione">Destinazione</param>
        /// <returns> esito fel'operazione</returns>
        public static bool Copia(object Sorgente, object Destinazione)
        {

            Type T = null;

            // Clono il tipo in base al tipo del'oggetto chiamante che permette di definire le sottoclassi
            // NB: Bug trovato: Se sono in presenza di 'SottoClassi' (di Sottoclassi, di Sottoclassi...)
            //     è possibile che il compilatore non trovi dei campi molto specifici...
            if (Sorgente.GetType().IsSubclassOf(Destinazione.GetType()))
                T = Destinazione.GetType();
            else
                T = Sorgente.GetType();

            if (CopiaRicorsiva(Sorgente, ref Destinazione, T) == false)
                return false;
            return true;
        }
        internal static bool CopiaRicorsiva(object Sorgente, ref object Destinazione, Type Tipo)
        {
            Type T = Tipo.BaseType;
            try
            {
                // Each base level is copied before the fields of Tipo itself. The walk stops at
                // object or at the first abstract base, which for DBObject subclasses is DBObject.
                while (T != typeof(Object) && T.IsAbstract == false)
                {
                    // A generic base such as a generic list or dictionary is copied as a whole
                    // collection by CopiaGenerici, not field by field.
                    if (T.IsGenericType)
                    {
                        if (CopiaGenerici(Sorgente, ref Destinazione, T) == false)
                            return false;
                    }
                    else
                    {
                        if (CopiaRicorsiva(Sorgente, ref Destinazione, T) == false)
                            return false;
                    }

                    // Proseguo con la copia dei campi delle superclassi
                    T = T.BaseType;
                }
                return CopiaTipo(Sorgente, ref Destinazione, Tipo);
            }
            catch (Exception)
            {
                // Nested calls let the exception rise, so only the outermost call reports it.
                if (DBObject_Utils.IsChiamataInterna())
                    throw;

                string Txt = "Si è verificata una eccezione durante la copia di un oggetto." +
                       "\rEseguire l'override della funzione 'public bool Copia(Sorgente, ref Destinazione)'" +
                       " per:\rSorgente: '" + Sorgente.GetType()?.ToString() +
                       "'\rDestinazione: '" + Destinazione.GetType()?.ToString() +
                       "''\rTipo: '" + Tipo.ToString() + "'";
                cSetup.Errore("DBObject", 4, Txt, eTipoMessaggi.Critici); 
                return false;
            }
        }

        /// <summary>
        /// Prova a creare un'istanza di una classe che potrebbe non avere un costruttore adeguato al crearne
        /// una... in quel caso altri metodi...alt metodi..
        /// </summary>
        /// <param name="Tipo">
        /// il tipo dfi cui creare una istanza
        /// </param>
        /// <returns>
        /// Oggetto con una istanza
        /// </returns>
        private static object CreaOggetto(Type Tipo)
        {
            ConstructorInfo[] CostruttoriDisponibili = null;
            ParameterInfo[] Parametri = null;
            Object nuovaClasse = null;

            // This branch is taken only for a reference type with no parameterless
            // constructor, public or not.
            if (Tipo.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && Tipo.IsValueType == false)
            {
                CostruttoriDisponibili = Tipo.GetConstructors();
                if (CostruttoriDisponibili.Length > 0)
                {
                    Parametri = CostruttoriDisponibili[0].GetParameters();
                    if (Parametri == null)
                        nuovaClasse = Activator.CreateInstance(Tipo);
                    else
                    {
                        try
                        {
                            // Each parameter gets its default value: null, or zero for a value type.
                            nuovaClasse = CostruttoriDisponibili[0].Invoke(new object[Parametri.Length]);
                        }
                        catch (Exception)
                        {
                            // Uninitialized objects have no constructor or field initializer
                            // run, so their fields hold default values such as null.
                            nuovaClasse = FormatterServices.GetSafeUninitializedObject(Tipo);
                        }
                    }
                }
                else
                {
                    // With no public constructor at all, an uninitialized instance is
                    // returned.
                    nuovaClasse = FormatterServices.GetUninitializedObject(Tipo);
                }
            }
            else
            {
                nuovaClasse = Activator.CreateInstance(Tipo);
            }


            //  questa verifica è insufficiente la funzione ritorna che una nuova istanza e stata allocata
            //  se non ci sono costruttori.. quindi l'istanza è corretta ma priva di costruttore.. va bene se
            //  si chiude lì la funzione, infatti non serve portare ulteriore dettaglio al programmatore
            //
            if (nuovaClasse == null)
            {
                if (!DBObject_Utils.IsChiamataInterna())
                    cSetup.AddErrore("Errore in CreaOggetto(). \n Impossibile creare una istanza per il Tipo:'" + Tipo.Name + "'");
                return null;
            }
            return nuovaClasse;
        }
        private static bool CopiaItem(FieldInfo Item, object pSorgente, ref object pDestinazione)
        {
            IDictionaryEnumerator DictionaryEnumerator = null;
            Type Tipo = null;
            object Destinazione = null;
            object Sorgente = null;
            try
            {
                Tipo = Item.FieldType;

                // caso di ICloneable. Quindi Clone..
                if (Tipo.GetInterface("ICloneable") != null)
                {
                    var Clonabile = (ICloneable)Item.GetValue(pSorgente);
                    if (Clonabile == null)
                    {
                        // In origine c'era 'continua'. Questo serviva a evitare i setvalue su null...
                        // Ma così facendo dei campi null che non lo sono in realtà... Non vengono propagati..
                        Item.SetValue(pDestinazione, null);
                    }
                    else
                    {
                        object Copia = Clonabile.Clone();
                        Item.SetValue(pDestinazione, Copia);
                    }
                }


                // Se il campo è un campo classe
                else if (Tipo.IsSubclassOf(typeof(DBObject)) || (Tipo.IsClass && Tipo.Namespace.Contains("ObjectDBAccess")))
                {
                    Destinazione = Item.GetValue(pDestinazione);
                    Sorgente = Item.GetValue(pSorgente);

                    if (Destinazione == null)
                    {
                        if (Sorgente != null)
                        {
                            // The new object uses the source value's runtime type, which needs a
                            // public parameterless constructor. It is attached only after its copy
                            // succeeds.
                            Destinazione = Activator.CreateInstance(Sorgente.GetType());
                            if (Copia(Sorgente, Destinazione) == false)
                                return false;
                            Item.SetValue(pDestinazione, Destinazione);
                        }
                    }
                    else
                    {
                        if (Sorgente == null)
                        {
                            Destinazione = null;
                            Item.SetValue(pDestinazione, Destinazione);
                        }
                        else
                        {
                            // An existing destination object is filled in place, so other
                            // references to it see the copied values.
                            if (Copia(Item.GetValue(pSorgente), Item.GetValue(pDestinazione)) == false)
                                return false;
                        }
                    }
                }


                // Se è un bidimensionale oggetto...
                else if (Item.FieldType.IsSubclassOf(typeof(Array)))
                {
                    var Source = (Array)Item.GetValue(pSorgente);
                    if (Source != null)
                    {
                        var Dest = (Array)Source.Clone();
                        Source.CopyTo(Dest, 0);
                        Item.SetValue(pDestinazione, Dest);
                    }
                    else
                    {
                        Item.SetValue(pDestinazione, null);
                    }
                }


                // Se è una lista (non nel BD come un campo ma in un oggetto in malloc)
                //     Se il tipo della classe è un dictionary
                //     Se il tipo della classe è un List..
                else
                {
                    // An existing destination list is cleared and refilled rather than replaced,
                    // so references to the list itself stay valid.
                    if (Tipo.GetInterface("IList") != null)
                    {
                        var Source = (IList)Item.GetValue(pSorgente);
                        var Dest = (IList)Item.GetValue(pDestinazione);


                        // se sorgente è null azzero la destinazione
                        if (Source == null)
                        {
                            Item.SetValue(pDestinazione, null);
                            return true;
                        }
                        // Se il Tipo è di una lista bidimensionale inizializzato in classe
                        // è possibile che sia nulla pur essendo stata inizializzata..
                        // nella mia implementazione la facio
                        if (Dest == null)
                        {
                            Dest = (IList)CreaOggetto(Tipo);
                            Item.SetValue(pDestinazione, Dest);
                        }
                        else
                        {
                            // se non lo è gli levo il contenuto.
                            Dest.Clear();
                        }

                        // Carico il contenuto...
                        foreach (var item in Source)
                        {
                            if (item != null)
                            {
                                // se il tipo è una variabile di tipo valore bypasso...
                                if (item.GetType().IsValueType || item.GetType() == typeof(string))
                                {
                                    // Caso di object con Clone
                                    if (item.GetType().GetInterface("ICloneable") != null)
                                        Dest.Add(((ICloneable)item).Clone());
                                    else
                                        Dest.Add(item);
                                }
                                else
                                {
                                    var New = CreaOggetto(item.GetType());
                                    if (!Copia(item, New))
                                        return false;
                                    Dest.Add(New);
                                }
                            }
                        }
                    }
                    else if (Item.FieldType.GetInterface("IDictionary") != null)
                    {
                        // Keys are reused as they are; only the values are copied. A null source
                        // makes the destination null, as for lists.
                        if (Item.GetValue(pSorgente) == null)
                        {
                            Item.SetValue(pDestinazione, null);
                            return true;
                        }
                        var Dest = (IDictionary)Item.GetValue(pDestinazione);
                        if (Dest == null)
                        {
                            Dest = (IDictionary)CreaOggetto(Tipo);
                            Item.SetValue(pDestinazione, Dest);
                        }
                        else
                        {
                            // se non lo è gli levo il contenuto.
                            Dest.Clear();
                        }
                        // Con i Dictionary gestisco la copia di ogni coppia della collezioni... chiave[nome] e contenuto[Valore]...
                        DictionaryEnumerator = ((IDictionary)Item.GetValue(pSorgente)).GetEnumerator();
                        while (DictionaryEnumerator.MoveNext())
                        {
                            // Valore costituente la chiave
                            if (DictionaryEnumerator.Value == null)
                            {
                                // A null value keeps its key with a null value.
                                Dest.Add(DictionaryEnumerator.Key, null);
                                continue;
                            }

                            // se il tipo è una variabile di tipo valore bypasso...
                            if (DictionaryEnumerator.Value.GetType().IsValueType || DictionaryEnumerator.Value.GetType() == typeof(string))
                            {
                                // Caso di object con Clone
                                if (DictionaryEnumerator.Value.GetType().GetInterface("ICloneable") != null && DictionaryEnumerator.Value != null)
                                    Dest.Add(DictionaryEnumerator.Key, ((ICloneable)DictionaryEnumerator.Value).Clone());
                                else
                                    Dest.Add(DictionaryEnumerator.Key, DictionaryEnumerator.Value);
                            }
                            // Caso di Classe...
                            else
                            {
                                var New = CreaOggetto(DictionaryEnumerator.Value.GetType());

                                if (!Copia(DictionaryEnumerator.Value, New))
                                    return false;
                                if (Dest.Contains(DictionaryEnumerator.Key))
                                {
                                    if (DictionaryEnumerator.Value.GetType().IsSubclassOf(typeof(object)))
                                    {
                                        ((DBObject)New).Cancellazione(false);
                                    }
                                }
                                else
                                {
                                    Dest.Add(DictionaryEnumerator.Key, New);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Anything else, including plain value types, is assigned directly, so
                        // reference-type values are shared between source and destination.
                        Item.SetValue(pDestinazione, Item.GetValue(pSorgente));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DBObject_Utils.IsChiamataInterna())
                    throw;


                cSetup.Errore("DBObject", 1378, ex.ToString(), eTipoMessaggi.Debug);
                return false;
            }
        }
        private static bool CopiaGenerici(object pSorgente, ref object pDestinazione, Type FieldType)
        {
            IDictionaryEnumerator DictionaryEnumerator = null;
            try
            {
                // Caso di Interface e oggetto con CloneObject()
                if (FieldType.GetInterface("ICloneable") != null && FieldType.GetInterfaces().Contains(typeof(IDBObject_Generici)) == false)
                {
                    // A null source casts to null and is reported. Otherwise pDestinazione is
                    // replaced by the clone.
                    var Ogg = (ICloneable)pSorgente;
                    if (Ogg == null)
                    {
                        if (!DBObject_Utils.IsChiamataInterna())
                            cSetup.AddErrore("Errore in CopiaGenerici().\nICloneable non definita per: " + pSorgente.GetType().Name);
                        return false;
                    }
                    pDestinazione = Ogg.Clone();
                }


                else if (FieldType.IsSubclassOf(typeof(System.Array)))
                {
                    MessageBox.Show("Si sta copiando nella funzione 'CopiaGenerici' il tipo:'" + pSorgente.GetType().Name + "' come Array");
                    return false;
                }


                // Caso di oggetto Basato su interfaccia IList (Include Array..)
                else if (FieldType.GetInterface("IList") != null)
                {
                    // Here the object itself is the list: this branch runs for types deriving from
                    // a list.
                    var Source = (IList)pSorgente;
                    var Dest = (IList)pDestinazione;
                    if (Source == null)
                    {
                        Dest = null;
                        return true;
                    }
                    // The destination must already exist; it is filled, never created here.
                    if (Dest == null)
                    {
                        const int ErrKey = 1342;
                        const string ErrTxt = "CopiaGenerici";
                        if (DBObject_Utils.IsChiamataInterna())
                            throw new Exception(ErrKey.ToString() + " - " + ErrTxt);
                        cSetup.Errore("DBObject", ErrKey, ErrTxt, eTipoMessaggi.Critici);
                        return false;
                    }
                    else
                    {
                        // se non lo è gli levo il contenuto.
                        Dest.Clear();
                        foreach (var item in Source)
                        {
                            if (item != null)
                            {
                                // Caso di Classe...
                                if (item.GetType().IsValueType == false && item.GetType() != typeof(string))
                                {
                                    var New = CreaOggetto(item.GetType());
                                    if (!Copia(item, New))
                                        return false;
                                    Dest.Add(New);
                                }
                                else if (item.GetType().IsSubclassOf(typeof(DBObject)) == false)
                                {
                                    // Caso di object con Clone
                                    if (item.GetType().GetInterface("ICloneable") != null)
                                        Dest.Add(((ICloneable)item).Clone());
                                    else
                                        Dest.Add(item);
                                }
                            }
                        }
                    }
                }

                // caso di IDictionary
                else if (FieldType.GetInterface("IDictionary") != null)
                {
                    // As with lists, the destination must already exist, and it is cleared before
                    // filling.
                    var Dest = (IDictionary)pDestinazione;
                    if (Dest == null)
                    {
                        const int ErrKey = 1343;
                        const string ErrTxt = "CopiaGenerici";
                        if (DBObject_Utils.IsChiamataInterna())
                            throw new Exception(ErrKey.ToString() + " - " + ErrTxt);
                        cSetup.Errore("DBObject", ErrKey, ErrTxt, eTipoMessaggi.Critici);
                        return false;
                    }
                    // se non lo è gli levo il contenuto.
                    Dest.Clear();
                    // Con i Dictionary gestisco la copia di ogni coppia della collezioni... chiave[nome] e contenuto[Valore]...
                    DictionaryEnumerator = ((IDictionary)pSorgente).GetEnumerator();
                    while (DictionaryEnumerator.MoveNext())
                    {
                        // Valore costituente la chiave
                        if (DictionaryEnumerator.Value == null)
                        {
                            Dest.Add(DictionaryEnumerator.Key, null);
                        }
                        // Caso di Classe...
                        else if (DictionaryEnumerator.Value.GetType().IsValueType == false && DictionaryEnumerator.Value.GetType() != typeof(string))
                        {
                            var New = CreaOggetto(DictionaryEnumerator.Value.GetType());

                            if (Copia(DictionaryEnumerator.Value, New) == false)
                                return false;

                            if (Dest.Contains(DictionaryEnumerator.Key))
                            {
                                if (DictionaryEnumerator.Value.GetType().IsSubclassOf(typeof(object)))
                                {
                                    ((DBObject)New).Cancellazione(false);
                                }
                            }
                            else
                            {
                                Dest.Add(DictionaryEnumerator.Key, New);
                            }
                        }
                        // Caso di object con Clone
                        else if (DictionaryEnumerator.Value.GetType().GetInterface("ICloneable") != null && DictionaryEnumerator.Value != null)
                        {
                            Dest.Add(DictionaryEnumerator.Key, ((ICloneable)DictionaryEnumerator.Value).Clone());
                        }
                        // se il tipo è una variabile di tipo valore bypasso...
                        else
                        {
                            Dest.Add(DictionaryEnumerator.Key, DictionaryEnumerator.Value);
                        }
                    }
                }

                // Caso di tipo non riconosciuto
                else
                {
                    const int ErrKey = 1344;
                    string ErrTxt = "Tipo Generico non Riconosciuto:" + pSorgente.GetType()?.ToString();
                    if (DBObject_Utils.IsChiamataInterna())
                        throw new Exception(ErrKey.ToString() + " - " + ErrTxt);
                    cSetup.Errore("DBObject", ErrKey, ErrTxt, eTipoMessaggi.Critici);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DBObject_Utils.IsChiamataInterna())
                    throw;


                cSetup.Errore("DBObject", 1345, ex.Message, eTipoMessaggi.Critici);
                return false;
            }
        }
        private static bool CopiaTipo(object pSorgente, ref object pDestinazione, Type Tipo)
        {
            FieldInfo Info = null;
            var Sorgente = pSorgente;
            var Destinazione = pDestinazione;

            try
            {
                // verifico tutti i campi che non mi costituiscono una 'Relazione 1-N'
                // questo perchè:
                // - nelle relazioni 1-1
                //     .. copio le istanze dei campi...
                // - nelle 'Relazioni N-M
                //     .. queste operazioni sono già scritte nel codice delle 'relazioni'
                // - nelle 'Relazioni 1-N
                //     .. copio le liste di campi
                foreach (FieldInfo field in DBObject_Utils.GetCampiRelazioni(Tipo, eTipoFieldInfo.ALL))
                {
                    // For IDBObject_Generici types, fields whose names contain "Contenitore" are
                    // not copied.
                    if (Tipo.GetInterfaces().Contains(typeof(IDBObject_Generici)) && field.Name.Contains("Contenitore"))
                        continue;
                    // Fields marked NoCopyField are left untouched on the destination.
                    if (IsCampoAttivo(field) == false)
                        continue;

                    Info = field;

                    if (!CopiaItem(field, Sorgente, ref Destinazione))
                        return false;
                }

                // PostCopia runs once, at the level where source, destination and Tipo are the
                // same type, after all base levels. Its result becomes the result of the copy.
                if (pSorgente.GetType() == pDestinazione.GetType() && pSorgente.GetType() == Tipo && pSorgente.GetType().IsSubclassOf(typeof(DBObject)))
                    return ((DBObject)Sorgente).PostCopia((DBObject)Destinazione);
                else
                    return true;
            }
            catch (Exception ex)
            {
                int Key = 79;
                string Txt = "Si è verificata una eccezione durante la copia di un oggetto.\r" + "Eseguire l'override della funzione " +
                 "'public bool CopiaTipo(Object pSorgente, Object pDestinazione, Type Tipo)':";
                Txt += "\rTipo di pSorgente: " + pSorgente.GetType()?.ToString();
                Txt += "\rTipo di pDestinazione: " + pDestinazione.GetType()?.ToString();
                Txt += "\rTipo: " + Tipo.Name;
                Txt += "\rAttributo che ha causato l'eccezione: " + Info?.Name;
                Txt += "\r\rEccezione: " + ex.Message;
                if (DBObject_Utils.IsChiamataInterna())
                    throw new Exception(Key.ToString() + " - " + Txt);
                if (pDestinazione.GetType().IsSubclassOf(typeof(DBObject)))
                    cSetup.Errore((DBObject)pDestinazione, Key, Txt, eTipoMessaggi.Critici);
                else
                    cSetup.Errore("DBObject", Key, Txt, eTipoMessaggi.Critici);
                return false;
            }
        }


    }
}
