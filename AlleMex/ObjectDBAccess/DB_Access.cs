/*
 * Maps classes derived from DBObject onto database tables through reflection over their
 * attribute-marked fields, and loads, saves, deletes and bulk-clears those objects together with
 * their 1-1, N-1, 1-N and N-M relations. Each level of a class hierarchy has its own table keyed
 * by the same Id, so Carica and Salva handle the base type first and then the derived table, while
 * Cancellazione clears a level's children, then the base levels, then that level's row. Queries
 * run through short-lived DB_AccessBase objects built from the connection string and the optional
 * shared connection and transaction. Failures are recorded in Errori and reported as false, null
 * or -1; only ConflittoEqualIDException leaves Salva as an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace AlleMex.ObjectDBAccess
  {
  /// <summary>
  /// State set by the constructor never changes afterwards; only Errori accumulates entries, and
  /// InCaricamento grows and shrinks while loads are in progress.
  /// </summary>
  internal sealed class DB_Access
    {
    /// <summary>
    /// Passed to every DB_AccessBase the class creates and copied onto every object it instantiates
    /// while loading, so related objects read from the same database.
    /// </summary>
    private string StringaDiConnessione;
    /// <summary>
    /// Message flags forwarded to each DB_AccessBase; Cancella also tests the Richiesta bit to
    /// decide whether to ask the user before deleting.
    /// </summary>
    private eTipoMessaggi TipoMessaggi;
      /// <summary>
      /// Connessione eventuale al database
      /// </summary>
    private DbConnection Connessione;
      /// <summary>
      /// Transazione eventuale da verificare se gli oggetti sono coinvolti nella transazione
      /// </summary>
    private DbTransaction Transazione;
    /// <summary>
    /// Collects the errors of every operation run through this instance; methods record here and
    /// then return false, null or -1 instead of throwing.
    /// </summary>
    internal cErrori Errori = new cErrori(null);
    /// <summary>
    /// Overwritten in the constructor from the connection string. Salva and SalvaRelazioneN_M use
    /// it to quote column names with backticks for Access and to write bare names for the SQL
    /// Server kinds, and Salva refuses an update when it is Nessuno.
    /// </summary>
    private cTipoDatabase.eTipoDatabase TipoDatabase = cTipoDatabase.eTipoDatabase.Access;
    // The objects whose Carica is under way. A 1-1 or N-1 relation back to one of them gets that
    // object instead of loading it again.
    private List<DBObject> InCaricamento = new List<DBObject>();
      /// <summary>
      /// Istanzia un oggetto in grado di accedere ai dati attraverso l'utilizzo del DataBase specificato
      /// </summary>
      /// <param name="stringaDiConnessione"></param>
      /// <param name="TipoMessaggi"></param>
      /// <param name="Connessione">Connessione eventuale al database</param>
    internal DB_Access(string stringaDiConnessione, eTipoMessaggi TipoMessaggi, DbConnection Connessione = null, DbTransaction Transazione = null)
      {
      this.StringaDiConnessione = stringaDiConnessione;
      // CalcolaTipoDataBase derives the database kind from the connection string, so the field's
      // initial value never survives construction.
      this.TipoDatabase = cTipoDatabase.CalcolaTipoDataBase(StringaDiConnessione);
      this.TipoMessaggi = TipoMessaggi;
      // A null connection or transaction is stored as is and forwarded unchanged to each
      // DB_AccessBase created later.
      this.Connessione = Connessione;
      this.Transazione = Transazione;
      }

    /// <summary>
    /// Reads the TabellaAttribute declared on exactly this type, not an inherited one, and matches
    /// the attribute's type exactly. A type without one records a critical error and yields null.
    /// </summary>
    private string GetNomeTabella(Type Tipo)
      {
      try
        {
        foreach (Attribute InfoAttributo in Tipo.GetCustomAttributes(false))
          {
          if (InfoAttributo.GetType() == typeof(TabellaAttribute))
            return ((TabellaAttribute)InfoAttributo).NomeTabella;
          }

        Errori.Errore(1, "Errore in GetNomeTabella(). \n Nome non trovato per tipo:'" + Tipo.Name + "'",
          eTipoMessaggi.Critici);
        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(1353, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }
      }

    /// <summary>
    /// Restituisce il nome del database che deve essere usato per cercare l'attributo desiderato
    /// </summary>
    /// <param name="StringaDiConnessione"></param>
    /// <param name="Tipo"></param>
    /// <param name="NomeCampo"></param>
    /// <returns></returns>
    private string GetNomeTabellaInLista(string StringaDiConnessione, Type Tipo, string NomeCampo,
      string Prefisso = "")
      {
      // Whatever the database kind, the lookup goes through the Access variant.
      return GetNomeTabellaInListaAccess(StringaDiConnessione, Tipo, NomeCampo, Prefisso);
      }

    /// <summary>
    /// Walks from Tipo up through its base types and returns the table of the first one whose own
    /// fields map NomeCampo; the walk stops before DBObject itself, because IsDerivatoDa excludes
    /// the type being tested. Example: for Cliente deriving from Persona, with column Nome declared
    /// by Persona, Cliente is checked first and fails, then Persona matches and its table is
    /// returned. Each type that lacks the column adds an entry to Errori on the way. An empty
    /// string means no type maps the column.
    /// </summary>
    private string GetNomeTabellaInListaAccess(string StringaDiConnessione, Type Tipo, string NomeCampo,
      string Prefisso = "")
      {
      try
        {
        Type TipoDaVerificare = Tipo;
        while (IsDerivatoDa(typeof(DBObject), TipoDaVerificare))
          {
          if (IsCampoInTabellaAccess(StringaDiConnessione, TipoDaVerificare, NomeCampo, Prefisso))
            return GetNomeTabella(TipoDaVerificare);
          else
            TipoDaVerificare = TipoDaVerificare.BaseType;
          }

        return "";
        }
      catch (Exception ex)
        {
        Errori.Errore(250, ex.Message, eTipoMessaggi.Critici);
        return "";
        }
      }

    /// <summary>
    /// Verifica se un oggetto può essere eliminato o meno
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <returns></returns>
    internal bool VerificaCancellazione(DBObject Oggetto, ref bool IsVincoliFree)
      {
      // Returns true only when no object refers to Oggetto. On a referrer it builds the whole
      // chain of referring objects into one message, shows it in a MessageBox and returns false.
      // IsVincoliFree is lowered by the search whenever some class has a relation aimed at
      // Oggetto's type, even when no row refers to it.
      string stringaDiErrori = "";
      DBObject OggettoInErrore = null;

      try
        {
        // The first level looks only at 1-1 and N-1 links, that is columns in other tables that
        // hold Oggetto's Id; 1-N links are followed only from the second level of the chain on.
        if ((OggettoInErrore = VerificaCancellazioneRicorsiva(Oggetto, false, ref IsVincoliFree)) != null)
          {
          // The display name falls back to the bare class name when GetNomeClasse gives nothing.
          string nomeClasse = DBObject_Utils.GetNomeClasse(Oggetto.GetType());
          if (string.IsNullOrEmpty(nomeClasse))
            nomeClasse = Oggetto.GetType().Name;

          stringaDiErrori = "Eliminazione dell'oggetto '" + nomeClasse + "' ";
          stringaDiErrori += " NON consentita a causa di violazione dei vincoli d'integrità.";
          stringaDiErrori += "\nDi seguito la cascata degli oggetti che violano i Vincoli d'integrità:";

          nomeClasse = DBObject_Utils.GetNomeClasse(OggettoInErrore.GetType());
          if (string.IsNullOrEmpty(nomeClasse))
            nomeClasse = OggettoInErrore.GetType().Name;

          stringaDiErrori += "\n\nOggetto di tipo='" + nomeClasse + "' con Id='" + OggettoInErrore.Id.ToString() +
            "' che usa l'elemento che si sta tentando di eliminare.";

          // The loop follows the chain upward: each referring object found is checked in turn for
          // objects that refer to it, now including one-to-many links. The loop ends when a level
          // finds no referrer, that object fails to load, or the chain comes back to an object
          // already in it.
          var Catena = new List<DBObject> { Oggetto, OggettoInErrore };
          while ((OggettoInErrore = VerificaCancellazioneRicorsiva(OggettoInErrore, true, ref IsVincoliFree)) != null &&
            !Catena.Any(O => O.GetType() == OggettoInErrore.GetType() && O.Id == OggettoInErrore.Id))
            {
            Catena.Add(OggettoInErrore);
            nomeClasse = DBObject_Utils.GetNomeClasse(OggettoInErrore.GetType());
            if (string.IsNullOrEmpty(nomeClasse))
              nomeClasse = OggettoInErrore.GetType().Name;

            stringaDiErrori = stringaDiErrori + "\n\nOggetto di tipo='" + nomeClasse + "' con Id='" +
              OggettoInErrore.Id.ToString() + "' che usa l'elemento che compare al di sopra nella cascata.";
            }

          // The refusal is reported to the user here; the return value only says whether deletion
          // may go on.
          MessageBox.Show(stringaDiErrori, "Informazione");
          }
        return string.IsNullOrEmpty(stringaDiErrori);
        }
      catch (Exception)
        {
        // Any exception, from the search or from building the message, is treated as a refusal.
        return false;
        }
      }

    /// <summary>
    ///   Verifica se un oggetto può essere eliminato o meno andando a verificare anche se ci sono altri oggetto legati
    ///   attraverso delle relazioni
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <param name="Verificato">
    ///   Viene verificato sono gli oggetti che contengono delle proprietà col tipo 'Relazione1NAttribute'
    /// </param>
    /// <returns></returns>
    private DBObject VerificaCancellazioneRicorsiva(DBObject Oggetto, bool Verificato, ref bool IsVincoliFree)
      {
      // Scans every class returned by GetDBClass(false) and every relation it declares, looking
      // for a link whose target type is Oggetto's type, one of its bases or one of its subclasses;
      // for each such link it queries that class's table for a row pointing at Oggetto. The break
      // after a hit only ends the loop over that relation's links, so a later hit in another
      // relation or class replaces Id and Ogg, and the returned referrer is the last one found in
      // scan order.
      int Id = 0;
      DBObject Ogg = null;

      foreach (Type T in DBObject.GetDBClass(false))
        {
        //Salto il confronto per l'oggetto che si sta cercando di eliminare
        //Se lo cerco o derivato da esso salto, devo guardare se c'è qualcos'altro che usa questa classe
        if (T == Oggetto.GetType() || T.IsSubclassOf(Oggetto.GetType()))
          continue;

        foreach (cInfoRelazione IR in DBObject_Utils.GetRelazioni(T, eTipoRelazione.TR_All))
          {
          switch (IR.Relazione.GetTipo())
            {
            case eTipoRelazione.TR_1_N:
              // Verificato is false on the first call from VerificaCancellazione, so 1-N links are
              // ignored there and followed only while walking up the chain.
              if (Verificato)
                {
                foreach (cCollegamento Collegamento in ((Relazione1_NAttribute)IR.Relazione).ListaCollegamenti)
                  {
                  Type TipoRel = ((Relazione1_NAttribute)IR.Relazione).TipoDestinazione;
                  // The link counts when the destination type is Oggetto's type, a base of it or a
                  // subclass of it, so a relation declared against a base class also protects
                  // objects of derived classes.
                  if (TipoRel == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf(TipoRel) ||
                    TipoRel.IsSubclassOf(Oggetto.GetType()))
                    {
                    // Set as soon as a matching relation exists, before any row is looked up; a
                    // false value therefore means some relation targets this type, not that a row
                    // refers to it.
                    IsVincoliFree = false;
                    DB_AccessBase A = null;
                    try
                      {
                      A = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
                       // The table is the one, along T's hierarchy, that declares the source
                       // column; the command ends with WHERE so that AddFilterWhere can append the
                       // condition.
                       A.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista(StringaDiConnessione, T,
                          Collegamento.CampoSorgente.ToString()) + " WHERE ";
                        FieldInfo[] Attributi = DBObject.GetAttributi(Oggetto.GetType());
                        // For a 1-N link the value searched for is Oggetto's field mapped to the
                        // destination column, compared with the Id of T's rows. Example: if that
                        // field holds 15, the query looks for a row of T whose Id is 15.
                        int ValId =
                          (int)
                            DBObject_Utils.GetValoreAttributoDaCampo(Oggetto, Attributi,
                              Collegamento.CampoDestinazione);
                      A.AddFilterWhere("Id", "=", ValId);

                      // A failed command is only recorded; HasRows is read afterwards either way,
                      // and any exception it raises is swallowed by the catch below.
                      if (!A.EseguiComando()) Errori.Errore(Oggetto, 5, "Fallito Comando SQL:" + A.Comando.CommandText, eTipoMessaggi.Critici);
                      if (A.HasRows)
                        {
                        if (A.Risultati.Read())
                          {
                          // Only the first row is used. The Id is kept in the outer variable, and
                          // the final load is given that Id, so Ogg here only needs to be of type
                          // T.
                          Id = int.Parse(A.Risultati["Id"].ToString());
                          Ogg = (DBObject)Activator.CreateInstance(T);
                          break;
                          }
                        }
                      }
                    catch (Exception)
                      {
                      // An exception skips this link and moves on to the next one; the finally
                      // still disposes the command.
                      continue;
                      }
                    finally
                      {
                      A?.Dispose();
                      }
                    }
                  }
                }
              break;

            case eTipoRelazione.TR_N_1:
              foreach (cCollegamento Collegamento in ((RelazioneN_1Attribute)IR.Relazione).ListaCollegamenti)
                {
                // For N-1 the type of T's field mapped to the source column tells which class the
                // foreign column points at.
                Type TipoRel = DBObject_Utils.GetTipoAttributoDaCampo(T, Collegamento.CampoSorgente.ToString());
                if (TipoRel == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf(TipoRel) ||
                  TipoRel.IsSubclassOf(Oggetto.GetType()))
                  {
                  IsVincoliFree = false;
                  DB_AccessBase A = null;
                  try
                    {
                    A = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
                    A.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista(StringaDiConnessione, T,
                        Collegamento.CampoSorgente.ToString()) + " WHERE ";
                    // N-1 example: when a Cliente with Id 7 is being deleted, a class whose N-1
                    // field uses column IdCliente is queried for a row with IdCliente equal to 7,
                    // and the first such row becomes the referrer.
                    A.AddFilterWhere(Collegamento.CampoSorgente.ToString(), "=", Oggetto.Id);
                    
                    if (!A.EseguiComando()) Errori.Errore(Oggetto, 5, "Fallito Comando SQL:" + A.Comando.CommandText, eTipoMessaggi.Critici);
                    if (A.HasRows)
                      {
                      if (A.Risultati.Read())
                        {
                        Id = int.Parse(A.Risultati["Id"].ToString());
                        Ogg = (DBObject)Activator.CreateInstance(T);
                        Ogg.Id = Id;
                        break;
                        }
                      }
                    }
                  catch (Exception)
                    {
                    continue;
                    }
                  finally
                    {
                    A?.Dispose();
                    }
                  }
                }
              break;

            case eTipoRelazione.TR_1_1:
              foreach (cCollegamento Collegamento in ((Relazione1_1Attribute)IR.Relazione).ListaCollegamenti)
                {
                // 1-1 links are checked the same way as N-1: T's column named by the link's source
                // must not hold Oggetto's Id.
                Type TipoRel = DBObject_Utils.GetTipoAttributoDaCampo(T, Collegamento.CampoSorgente.ToString());
                if (TipoRel == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf(TipoRel) ||
                  TipoRel.IsSubclassOf(Oggetto.GetType()))
                  {
                  IsVincoliFree = false;
                  DB_AccessBase A = null;
                  try
                    {
                    A = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
                     A.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista(StringaDiConnessione, T,
                        Collegamento.CampoSorgente.ToString()) + " WHERE ";
                      A.AddFilterWhere(Collegamento.CampoSorgente.ToString(), "=", Oggetto.Id);

                      if (!A.EseguiComando()) Errori.Errore(Oggetto, 5, "Fallito Comando SQL:" + A.Comando.CommandText, eTipoMessaggi.Critici);
                      if (A.HasRows)
                      {
                        if (A.Risultati.Read())
                        {
                          Id = int.Parse(A.Risultati["Id"].ToString());
                          Ogg = (DBObject)Activator.CreateInstance(T);
                          Ogg.Id = Id;
                          break;
                        }
                      }
                    }
                  catch (Exception)
                    {
                    continue;
                    }
                  finally
                    {
                    if (A != null)
                      A.Dispose();
                    }
                  }
                }
              break;

            default:
              break;
            }
          }
        }

      // A referrer counts only if its Id is positive and it loads through its own Carica; a load
      // failure returns null, which the caller reads as no referrer and which therefore also ends
      // the chain.
      if (Ogg != null && Id > 0)
        {
        if (Ogg.Carica(Id))
          return Ogg;
        }

      return null;
      }

    private bool IsCampoInTabellaAccess(string StringaDiConnessione, Type Tipo, string NomeCampo, string Prefisso = "")
      {
      // Decides whether Tipo's own mapped fields include the column NomeCampo. A field's column
      // name comes from its CampoAttribute or, for 1-1 and N-1 relations, from the first link's
      // source; N-M fields are skipped once their relation initializes, and a failed
      // initialization makes the whole answer false. The comparison is case-sensitive.
      try
        {
        foreach (FieldInfo InfoAttributo in DBObject_Utils.GetCampiRelazioni(Tipo, eTipoFieldInfo.ALL_CUSTOM))
          {
          if (!DBObject.IsValidoAttributo(InfoAttributo, Tipo))
            continue;

          object[] Attributi = InfoAttributo.GetCustomAttributes(false);
          object Attributo = null;

          string NomeCampoDB = "";
          if ((Attributo = DBObject.ContieneTipo(Attributi, typeof(CampoAttribute))) != null)
            {
            NomeCampoDB = ((CampoAttribute)Attributo).NomeCampo;
            }
          else if ((Attributo = DBObject.ContieneTipo(Attributi, typeof(Relazione1_1Attribute))) != null)
            {
            NomeCampoDB = (string)((Relazione1_1Attribute)Attributo).ListaCollegamenti[0].CampoSorgente;
            }
          else if ((Attributo = DBObject.ContieneTipo(Attributi, typeof(RelazioneN_1Attribute))) != null)
            {
            NomeCampoDB = (string)((RelazioneN_1Attribute)Attributo).ListaCollegamenti[0].CampoSorgente;
            }
          else if ((Attributo = DBObject.ContieneTipo(Attributi, typeof(RelazioneN_MAttribute))) != null)
            {
            if (((RelazioneN_MAttribute)Attributo).InizializzataRelazione(StringaDiConnessione, Tipo))
              continue;
            else
              return false;
            }
          else
            continue;

          if (NomeCampo == NomeCampoDB)
            {
            return true;
            }
          }

        // Reaching the end means no field matched; the miss is recorded even when a caller goes on
        // to try a base type.
        Errori.AddErrore("Errore in IsCampoInTabellaAccess().\nCampo:" + NomeCampo + " non trovato in Tabella:" +
          GetNomeTabella(Tipo));
        return false;
        }
      catch (Exception ex)
        {
        this.Errori.Errore(55, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    /// <summary>
    /// Restituisce l'id da utilizzare per un nuovo elemento
    /// </summary>
    /// <param name="Tipo">
    /// Tipo da utilizzare per l'individuazione del campo per il quale cercare il massimo.
    /// Se il campo non viene fornito viene utilizzato il Campo Id di default
    /// </param>
    /// <param name="NomeCampo">
    /// Nome del campo da utilizzare per l'individuazione del campo per il quale cercare il massimo.
    /// Se non viene fornito viene utilizzato il Campo Id di default.
    /// </param>
    /// <returns></returns>
    internal int GetNewId(Type Tipo, string NomeCampo = "Id")
      {
      DB_AccessBase DB = null;
      string Comando = "";

      // Returns one more than the current maximum of the column, 1 when the table is empty, and -1
      // when the query fails, throws or the maximum is negative. Example: with Ids 1, 2 and 41
      // present it returns 42. The default Id column is resolved through the _Id field and written
      // table-qualified; any other name is used as given.
      try
        {
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

        if (NomeCampo == "Id")
          {
          Comando = "SELECT MAX(" + GetCampoEstesoDaAttributo(Tipo, "_Id") + ") AS Valore FROM " + GetNomeTabella(Tipo);
          }
        else
          {
          Comando = "SELECT MAX(" + NomeCampo + ") AS Valore FROM " + GetNomeTabella(Tipo);
          }

        DB.Comando.CommandText = Comando;

        if (!DB.EseguiComando()) return -1;
        if (DB.HasRows)
          {
          if (DB.Risultati.Read())
            {
            var Val = DB.Risultati["Valore"];
            // MAX over an empty table yields one row holding DBNull, which is the case mapped to
            // 1.
            if (Convert.IsDBNull(Val))
              return 1;
            else
              {
              int Numero = int.Parse(Val.ToString());
              if (Numero < 0)
                return -1;

              return Numero + 1;
              }
            }
          }
        return 1;
        }
      catch (Exception)
        {
        return -1;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    /// <summary>
    /// Elimina l'Oggetto/Record specificato
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <returns></returns>
    internal bool Cancella(DBObject Oggetto, ref bool IsVincoliFree)
      {
      // Constraints are checked first; a refusal returns false with nothing deleted, and the
      // message has already been shown by VerificaCancellazione.
      if (VerificaCancellazione(Oggetto, ref IsVincoliFree) == false)
        return false;

      // When the Richiesta flag is set the user must confirm; answering anything but Yes deletes
      // nothing and still returns true.
      if ((TipoMessaggi & eTipoMessaggi.Richiesta) != 0)
        {
        if (MessageBox.Show("Volete eliminare l'elemento selezionato?", "Informativa", MessageBoxButtons.YesNo,
          MessageBoxIcon.Question) != DialogResult.Yes)
          return true;

        return Cancellazione(Oggetto, Oggetto.GetType());
        }

      return Cancellazione(Oggetto, Oggetto.GetType());
      }

    /// <summary>
    /// Elimina l'Oggetto/Record specificato
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <returns></returns>
    internal bool Cancellazione(DBObject Oggetto, Type Tipo)
      {
      // A null object counts as already deleted.
      if (Oggetto == null)
        return true;

      try
        {
        // Called first with the object's runtime type and then, recursively, with each base type
        // in turn, stopping before DBObject; each call deletes the row of its own level.
        Type TipoBaseDaCancellare = Tipo.BaseType;
        Type TipoDaCancellare = Tipo;

        //Pre e Post eventi di salvataggio da richiamare solo all'inizio e alla fine
        //Se Tipo==Oggetto.GetType() vuol dire che si sta salvando il tipo base, oltre al tipo derivato 
        if (TipoDaCancellare == Oggetto.GetType())
          {
          if (!Oggetto.PreCancellazione())
            {
            Errori.AddErrore("Errore in Cancellazione().\n Errore nella chiamata a PreCancellazione()");
            return false;
            }
          }

        // The order at each level is: children of this level's relations, then the whole base-type
        // chain, then this level's own row. Example for Cliente deriving from Persona: Cliente's
        // children, then Persona's children and Persona's row, then Cliente's row.
        foreach (cInfoRelazione IR in DBObject_Utils.GetRelazioni(TipoDaCancellare, eTipoRelazione.TR_Children))
          {
          // A 1-1 child is deleted through its own Cancellazione, 1-N children through each
          // element's Cancellazione, and N-M bridge rows directly; the first failure returns false
          // without undoing the steps already taken in this method.
          if (IR.Relazione.GetType() == typeof(Relazione1_1Attribute) &&
            !CancellazioneRelazione1_1((Relazione1_1Attribute)IR.Relazione, IR.InfoAttributo, Oggetto))
            return false;

          else if (IR.Relazione.GetType() == typeof(Relazione1_NAttribute) &&
            !CancellazioneRelazione1_N((Relazione1_NAttribute)IR.Relazione, IR.InfoAttributo, Oggetto))
            return false;

          else if (IR.Relazione.GetType() == typeof(RelazioneN_MAttribute) &&
            !CancellazioneRelazioneN_M((RelazioneN_MAttribute)IR.Relazione, Oggetto))
            return false;
          }

        if (TipoBaseDaCancellare != null && TipoBaseDaCancellare != typeof(DBObject))
          {
          // The base-level call ends by setting Oggetto.Id to 0, so the Id is saved and put back
          // for this level's own DELETE.
          int Id = Oggetto.Id;
          if (!Cancellazione(Oggetto, TipoBaseDaCancellare)) return false;
          Oggetto.Id = Id;
          }

        DB_AccessBase DB = null;
        try
          {
          DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
          DB.Comando.CommandType = CommandType.Text;
          // The row is found through the table-qualified column of the _Id field of this level's
          // type.
          DB.Comando.CommandText = "DELETE FROM " + GetNomeTabella(TipoDaCancellare) + " WHERE ";
          DB.AddFilterWhere(GetCampoEstesoDaAttributo(TipoDaCancellare, "_Id"), "=", Oggetto.Id);

          if (!DB.EseguiComando()) return false;

          //Pre e Post eventi di salvataggio da richiamare solo all'inizio e alla fine
          //Se Tipo==Oggetto.GetType() vuol dire che si sta salvando il tipo base, oltre al tipo derivato 
          if (TipoDaCancellare == Oggetto.GetType())
            {
            if (!Oggetto.PostCancellazione())
              {
              Errori.AddErrore("Errore in Cancellazione().\n Errore nella chiamata a PostCancellazione()");
              return false;
              }
            }
          }
        finally
          {
          if (DB != null)
            DB.Dispose();
          }
        // A successful deletion leaves the object with Id 0, which Salva treats as a new object to
        // insert.
        Oggetto.Id = 0;
        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 7, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    /// <summary>
    /// Verifica se la chiasse passata è di tipo semplice Singolo
    /// </summary>
    /// <param name="Tipo"></param>
    /// <returns></returns>
    internal static bool IsSemplice(Type Tipo)
      {
      // A class is simple only when it derives directly from DBObject and none of its valid fields
      // carries a relation attribute; LeggiTabella then fills it from one SELECT * row. Any
      // intermediate base class makes it non-simple even without relations.
      if (Tipo.BaseType != typeof(DBObject))
        return false;

      foreach (FieldInfo InfoAttributo in DBObject.GetAttributi(Tipo))
        {
        if (!DBObject.IsValidoAttributo(InfoAttributo, Tipo))
          continue;

        object[] Attributi = InfoAttributo.GetCustomAttributes(false);

        if (Attributi.Length != 0)
          {
          if (DBObject.ContieneTipo(Attributi, typeof(Relazione1_1Attribute)) != null) return false;
          if (DBObject.ContieneTipo(Attributi, typeof(RelazioneN_1Attribute)) != null) return false;
          if (DBObject.ContieneTipo(Attributi, typeof(RelazioneN_MAttribute)) != null) return false;
          if (DBObject.ContieneTipo(Attributi, typeof(Relazione1_NAttribute)) != null) return false;
          }
        }
      return true;
      }

    /// <summary>
    /// Carica tutti gli oggetti di tipo passato che soddisfano le condizioni specificate attraverso l'array di Filters
    /// </summary>
    /// <param name="Lista"></param>
    /// <param name="Tipo"></param>
    /// <param name="Filters"></param>
    /// <returns></returns>
    internal bool LeggiTabella(IList Lista, Type Tipo, cFilter[] Filters = null,
      DBObject_Utils.OggettiCoinvoltiDaOperazione OnOggettiDaLeggere = null,
      DBObject_Utils.RisultatoOperazioneSuOggetto OnOggettoLetto = null)
      {
      // Appends to Lista the objects of Tipo whose rows match all Filters, joined with AND in
      // array order. Simple classes are filled straight from the rows of one SELECT *; other
      // classes get only their Ids, and each object is then loaded through Carica by Id, which
      // also reads base tables and relations. The first object that fails to load stops the method
      // with false, leaving the objects added so far in Lista.
      DB_AccessBase DB = null;
      try
        {
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandType = CommandType.Text;

        DB.Comando.CommandText = (IsSemplice(Tipo) ? "SELECT * FROM " : "SELECT id FROM ") + GetNomeTabella(Tipo);
        if (Filters != null)
          {
          bool Primo = true;
          DB.Comando.CommandText += " WHERE ";
          foreach (var Filter in Filters)
            {
            if (!Primo)
              DB.Comando.CommandText += " AND ";

            // Each filter supplies its own column, operator and value to AddFilterWhere; the only
            // text between filters is the AND inserted here.
            DB.AddFilterWhere(Filter.NomeCampo, Filter.Operation, Filter.Valore);
            Primo = false;
            }
          }

        if (IsSemplice(Tipo))
          {
          if (!DB.EseguiComando()) return false;

          if (DB.HasRows)
            {
            // Rows are copied into a list first, so the reader can be disposed before any object
            // is loaded and the nested loads can run their own commands.
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            // The callback receives the row count before the first object is loaded; with no rows
            // it is never called.
            if (OnOggettiDaLeggere != null)
              OnOggettiDaLeggere(Records.Count);

            DB.Dispose(); DB = null;
            foreach (var Record in Records)
              {
              // Each object gets this instance's connection string, so relations loaded later use
              // the same database.
              DBObject Ogg = (DBObject)Activator.CreateInstance(Tipo);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;

              // The object is filled from the row already read, with no further query for its own
              // columns.
              if (!Carica(Ogg, Record, Ogg.GetType()))
                {
                if (OnOggettoLetto != null)
                  OnOggettoLetto(false);

                return false;
                }

              if (OnOggettoLetto != null)
                OnOggettoLetto(true);

              Lista.Add(Ogg);
              }
            }
          }
        else
          {
          if (!DB.EseguiComando()) return false;
          if (DB.HasRows)
            {
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose(); DB = null;

            if (OnOggettiDaLeggere != null)
              OnOggettiDaLeggere(Records.Count);

            foreach (var Record in Records)
              {
              DBObject Ogg = (DBObject)Activator.CreateInstance(Tipo);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;

              // Only the Id column was selected here; Carica by Id then reads every table of the
              // hierarchy for that Id.
              int Id = Convert.ToInt32(Record["Id"]);
              if (!Carica(Ogg, Id, Ogg.GetType()))
                {
                if (OnOggettoLetto != null)
                  OnOggettoLetto(false);

                return false;
                }

              if (OnOggettoLetto != null)
                OnOggettoLetto(true);

              Lista.Add(Ogg);
              }
            }
          }
        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(1380, ex.ToString(), eTipoMessaggi.Debug);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }

      }

    /// <summary>
    /// Carica tutti gli oggetti di tipo passato che soddisfano le condizioni specificate attraverso l'array di Filters
    /// </summary>
    /// <param name="Dizionario"></param>
    /// <param name="Tipo"></param>
    /// <param name="Filters"></param>
    /// <returns></returns>
    internal bool LeggiTabella(IDictionary Dizionario, Type Tipo, cFilter[] Filters = null,
      DBObject_Utils.OggettiCoinvoltiDaOperazione OnOggettiDaLeggere = null,
      DBObject_Utils.RisultatoOperazioneSuOggetto OnOggettoLetto = null)
      {
      // Fills Dizionario with the objects of Tipo whose rows match all Filters, keyed by Id, each
      // loaded by Id through Carica. For a type with a base class other than DBObject the Ids are
      // all collected first and the objects loaded after the row loop; for a direct subclass of
      // DBObject each object is loaded as its row is visited. Any exception gives false.
      DB_AccessBase DB = null;
      try
        {
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandType = CommandType.Text;
        DB.Comando.CommandText = "SELECT id FROM " + GetNomeTabella(Tipo);

        if (Filters != null)
          {
          bool Primo = true;
          DB.Comando.CommandText += " WHERE ";
          foreach (var Filter in Filters)
            {
            if (!Primo)
              DB.Comando.CommandText += " AND ";

            DB.AddFilterWhere(Filter.NomeCampo, Filter.Operation, Filter.Valore);
            Primo = false;
            }
          }

        if (!DB.EseguiComando()) return false;

        // A base class other than DBObject marks a type stored across several tables.
        Type TipoParentesco = Tipo.BaseType;
        List<int> IdOggettoCoinvolti = null;

        if (TipoParentesco != null && TipoParentesco != typeof(DBObject))
          {
          IdOggettoCoinvolti = new List<int>();
          }

        if (DB.HasRows)
          {
          List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose();
            DB = null;
          if (OnOggettiDaLeggere != null)
            OnOggettiDaLeggere(Records.Count);

          foreach (var Record in Records)
            {
            if (TipoParentesco != null && TipoParentesco != typeof(DBObject))
              {
              IdOggettoCoinvolti.Add(Convert.ToInt32(Record["Id"]));
              }
            else
              {
              DBObject Ogg = (DBObject)Activator.CreateInstance(Tipo);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;

              int Id = Convert.ToInt32(Record["Id"]);
              if (!Carica(Ogg, Id, Ogg.GetType()))
                {
                if (OnOggettoLetto != null)
                  OnOggettoLetto(false);

                return false;
                }

              if (OnOggettoLetto != null)
                OnOggettoLetto(true);

              // The dictionary is keyed by Id; a repeated Id throws, and that exception makes the
              // method return false.
              Dizionario.Add(Ogg.Id, Ogg);
              }
            }
          }

        // The collected Ids are loaded here, after the reader has been released; OnOggettoLetto
        // reports each result as in the other branch.
        if (TipoParentesco != null && TipoParentesco != typeof(DBObject))
          {
          DB?.Dispose();
          DB = null;
          foreach (var IdOggetto in IdOggettoCoinvolti)
            {
            DBObject Ogg = (DBObject)Activator.CreateInstance(Tipo);
            Ogg.StringaDiConnessione = this.StringaDiConnessione;

            if (!Carica(Ogg, IdOggetto, Ogg.GetType()))
              {
              if (OnOggettoLetto != null)
                OnOggettoLetto(false);

              return false;
              }

            if (OnOggettoLetto != null)
              OnOggettoLetto(true);

            Dizionario.Add(Ogg.Id, Ogg);
            }
          }

        return true;
        }
      catch (Exception)
        {
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    /// <summary>
    /// Carica l'istanza passata per l'Id specificato attraverso la chiamata ricorsiva della Carica passando il Tipo della classe
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <param name="Id"></param>
    /// <param name="Tipo"></param>
    /// <returns></returns>
    internal bool Carica(DBObject Oggetto, int Id, Type Tipo)
      {
      // Loads the part of Oggetto belonging to Tipo's table and, before it, the parts of every
      // base type. Example for Cliente deriving from Persona with Id 5: the call for Cliente first
      // calls itself for Persona, which reads Persona's row 5 and its relations; then Cliente's
      // row 5 is read, and PostCaricamento runs once, only at the Cliente level. Ok drives the
      // finally: only a successful load clears the modified flag.
      bool Ok = true;
      DB_AccessBase DB = null;

      try
        {
        Type TipoDaCaricare = Tipo;
        Type TipoBaseDaCaricare = Tipo.BaseType;

        if (TipoBaseDaCaricare != null && TipoBaseDaCaricare != typeof(DBObject))
          {
          if (!Carica(Oggetto, Id, TipoBaseDaCaricare))
            {
            Ok = false;
            return false;
            }
          }

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandType = CommandType.Text;

        // The row is selected by the table-qualified _Id column of this level, with the value
        // applied through AddFilterWhere.
        DB.Comando.CommandText = "SELECT * FROM " + GetNomeTabella(TipoDaCaricare) + " WHERE ";
        DB.AddFilterWhere(GetCampoEstesoDaAttributo(TipoDaCaricare, "_Id"), "=", Id);

        // A missing row at any level fails the whole load; the error text carries the command
        // text.
        if (!DB.EseguiComando() || !DB.HasRows)
          {
          Errori.AddErrore("Errore in Carica().\n DataReader vuoto per Id='" + Id.ToString() + "' per Comando:\n" +
            DB.Comando.CommandText);
          Ok = false;
          return false;
          }
        else
          {
          List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
          DB.Dispose(); DB = null;

          if (Records == null || Records.Count == 0)
            {
            Errori.AddErrore("Errore in Carica().\n DataReader vuoto per Id='" + Id.ToString());
            Ok = false;
            return false;
            }
          else
            {
            // The Id is stored before the fields are read, so the object already carries it while
            // its relations load and while it sits in InCaricamento.
            Oggetto._Id = Id;
            InCaricamento.Add(Oggetto);
            if (!Carica(Oggetto, Records[0], TipoDaCaricare))
              {
              Ok = false;
              return false;
              }
            else
              {
              //Pre e Post eventi di salvataggio da richiamare solo all'inizio e alla fine
              //Se Tipo==Oggetto.GetType() vuol dire che si sta salvando il tipo base, oltre al tipo derivato 
              if (TipoDaCaricare == Oggetto.GetType())
                {
                // PostCaricamento's result becomes the result of the whole load and decides,
                // through Ok, whether the modified flag is cleared.
                Ok = Oggetto.PostCaricamento();
                return Ok;
                }
              }
            }
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 8, ex.Message, eTipoMessaggi.Critici);
        Ok = false;
        return false;
        }
      finally
        {
        // Each level removes the entry it added; List.Remove takes out the first matching
        // reference, so nested levels for the same object balance out.
        InCaricamento.Remove(Oggetto);
        if (Ok) Oggetto._Modificato = false;
        if (DB != null)
          DB.Dispose();
        }
      }

    /// <summary>
    /// Carica i valori relativi alla classe passata dal Data Record specificato
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <param name="DR"></param>
    /// <param name="Tipo"></param>
    internal bool Carica(DBObject Oggetto, IDataRecord DR, Type Tipo)
      {
      // Fills the fields declared by Tipo from one row. Plain CampoAttribute fields are set during
      // the scan; relation fields are only queued, then loaded in a fixed order: 1-1, 1-N, N-1,
      // N-M. Because CampoAttribute is tested first, a field that also carries a relation
      // attribute is treated as a plain column. It neither recurses into base types nor runs
      // PostCaricamento; Carica by Id does both around it.
      Type TipoDaCaricare = Tipo;
      bool Ok = true;
      try
        {
        if (DR == null)
          {
          Errori.AddErrore("Errore in Carica().\n DR==null");
          Ok = false;
          return false;
          }

        FieldInfo[] Attributi = DBObject.GetAttributi(TipoDaCaricare);
        List<object[,]> LSinglecampoRel1_1 = null;
        List<object[,]> LSinglecampoRel1_N = null;
        List<object[,]> LCampoRelN_1 = null;
        List<object[,]> LRelN_M = null;

        // A type with no fields only records a debug note; the method still goes on and returns
        // true.
        if (Attributi.Length == 0)
          {
          string stringaDiErrori = "Nessun Campo è stato trovato per la tabella " + GetNomeTabella(Oggetto.GetType());
          Errori.Errore(Oggetto, 83, stringaDiErrori, eTipoMessaggi.Debug);
          }

        foreach (FieldInfo InfoAttributo in Attributi)
          {
          if (!DBObject.IsValidoAttributo(InfoAttributo, TipoDaCaricare))
            continue;

          object[] AttributiCampo = InfoAttributo.GetCustomAttributes(false);

          if (AttributiCampo.Length != 0)
            {
            if (DBObject.ContieneTipo(AttributiCampo, typeof(CampoAttribute)) != null)
              {
              // A plain field that fails to load stops the whole fill at once.
              if ((Ok = CaricaCampo(Oggetto, InfoAttributo, DR)) == false)
                return false;
              else
                continue;
              }
            else
              {
              object[,] ValoriRelazione = null;
              object T = null;

              if ((T = DBObject.ContieneTipo(AttributiCampo, typeof(Relazione1_1Attribute))) != null)
                {
                if (LSinglecampoRel1_1 == null)
                  LSinglecampoRel1_1 = new List<object[,]>();

                // Each queued entry pairs the relation attribute with its field in a 1x2 array, so
                // the later loops can read both back.
                ValoriRelazione = new object[1, 2] { { T, InfoAttributo } };
                LSinglecampoRel1_1.Add(ValoriRelazione);
                }
              else if ((T = DBObject.ContieneTipo(AttributiCampo, typeof(RelazioneN_1Attribute))) != null)
                {
                if (LCampoRelN_1 == null)
                  LCampoRelN_1 = new List<object[,]>();

                ValoriRelazione = new object[1, 2] { { T, InfoAttributo } };
                LCampoRelN_1.Add(ValoriRelazione);
                }
              else if ((T = DBObject.ContieneTipo(AttributiCampo, typeof(RelazioneN_MAttribute))) != null)
                {
                if (LRelN_M == null)
                  LRelN_M = new List<object[,]>();

                ValoriRelazione = new object[1, 2] { { T, InfoAttributo } };
                LRelN_M.Add(ValoriRelazione);
                }
              else if ((T = DBObject.ContieneTipo(AttributiCampo, typeof(Relazione1_NAttribute))) != null)
                {
                if (LSinglecampoRel1_N == null)
                  LSinglecampoRel1_N = new List<object[,]>();

                ValoriRelazione = new object[1, 2] { { T, InfoAttributo } };
                LSinglecampoRel1_N.Add(ValoriRelazione);
                }
              else
                continue;
              }
            }
          }

        if (LSinglecampoRel1_1 != null)
          {
          int Id = 0;
          Relazione1_1Attribute Relazione = null;
          foreach (object[,] ValoriRelazione in LSinglecampoRel1_1)
            {
            Relazione = (Relazione1_1Attribute)ValoriRelazione[0, 0];
            // The related Id comes from the first link's source column of this row; NULL is read
            // as 0, and 0 means no related object, so the field keeps whatever it held.
            Id = Convert.IsDBNull(DR[(string)(Relazione.ListaCollegamenti[0].CampoSorgente)]) ? 0 :
              Convert.ToInt32(DR[(string)(Relazione.ListaCollegamenti[0].CampoSorgente)]);
            if (Id != 0)
              {
              if ((Ok = CaricaRelazione1_1(Oggetto, (FieldInfo)ValoriRelazione[0, 1], Id)) == false)
                return false;
              }
            }
          }

        if (LSinglecampoRel1_N != null)
          {
          foreach (object[,] ValoriRelazione in LSinglecampoRel1_N)
            {
            // 1-N relations are read by a query of their own, so they take no value from this row.
            if ((Ok = CaricaRelazione1_N((Relazione1_NAttribute)ValoriRelazione[0, 0], (FieldInfo)ValoriRelazione[0, 1],
              Oggetto)) == false)
              return false;
            }
          }

        if (LCampoRelN_1 != null)
          {
          int Id = 0;
          RelazioneN_1Attribute Relazione = null;
          foreach (object[,] ValoriRelazione in LCampoRelN_1)
            {
            Relazione = (RelazioneN_1Attribute)ValoriRelazione[0, 0];
            Id = Convert.IsDBNull(DR[(string)(Relazione.ListaCollegamenti[0].CampoSorgente)]) ? 0 :
              Convert.ToInt32(DR[(string)(Relazione.ListaCollegamenti[0].CampoSorgente)]);
            if (Id != 0)
              {
              // An N-1 field is loaded exactly like a 1-1 field: the row's foreign column gives
              // the Id and CaricaRelazione1_1 loads or reuses the object.
              if ((Ok = CaricaRelazione1_1(Oggetto, (FieldInfo)ValoriRelazione[0, 1], Id)) == false)
                return false;
              }
            }
          }

        //RelN_M deve essere trattata dopo con il valori di Id Salvati
        if (LRelN_M != null)
          {
          foreach (object[,] ValoriRelazione in LRelN_M)
            {
            if ((Ok = CaricaRelazioneN_M((RelazioneN_MAttribute)ValoriRelazione[0, 0], (FieldInfo)ValoriRelazione[0, 1],
              Oggetto)) == false)
              return false;
            }
          }
        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 9, ex.Message, eTipoMessaggi.Critici);
        Ok = false;
        return false;
        }
      finally
        {
        // Only a fully successful fill clears the modified flag; a failed fill leaves it as it
        // was.
        if (Ok) Oggetto._Modificato = false;
        }
      }

    internal Image ImageFromDB(IDataRecord DR, string Campo)
      {
      try
        {
        // Returns null for a NULL column. SqlBinary values are unwrapped to their bytes; any other
        // value must already be a byte array, or the cast throws and the method records an error
        // and returns null.
        var V = DR.GetValue(DR.GetOrdinal(Campo));

        if (DR.IsDBNull(DR.GetOrdinal(Campo)) || V == null || V == Convert.DBNull || Convert.IsDBNull(V))
          {
          return null;
          }

        byte[] DatiImmagine = null;

        if (V.GetType() == typeof(System.Data.SqlTypes.SqlBinary))
          {
          DatiImmagine = ((System.Data.SqlTypes.SqlBinary)V).Value;
          }
        else
          {
          DatiImmagine = (byte[])V;
          }

        // The image reads from its stream for as long as it lives, so the stream stays open.
        return Image.FromStream(new System.IO.MemoryStream(DatiImmagine, false), true);
        }
      catch (Exception ex)
        {
        Errori.Errore(50, "Campo:'" + Campo + "'\r" + ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    internal Image ImageFromDB(DataRow DR, string Campo)
      {
      MemoryStream MS = null;

      try
        {
        // The DataRow version expects the column to hold a byte array; NULL gives null.
        if (Convert.IsDBNull(DR[Campo]))
          return null;

        MS = new System.IO.MemoryStream((byte[])DR[Campo], true);
        // Image data validation is requested, so bytes that are not an image throw and end in the
        // catch.
        var Immagine = Image.FromStream(MS, true, true);
        // The image reads from its stream for as long as it lives, so finally closes the stream
        // only when no image was made.
        MS = null;
        return Immagine;
        }
      catch (Exception ex)
        {
        Errori.Errore(51, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      finally
        {
        if (MS != null)
          {
          MS.Close();
          MS.Dispose();
          MS = null;
          }
        }
      }

    private bool CaricaCampo(DBObject Oggetto, FieldInfo info, IDataRecord DR)
      {
      try
        {
        // Sets one plain field of Oggetto from the record column named by its CampoAttribute. With
        // exactly one attribute on the field, that attribute is taken to be the CampoAttribute,
        // which holds because Carica calls this method only after finding one. With several, the
        // CampoAttribute is searched for; none found is a debug note and true, so the field is
        // skipped.
        int IndiceAttributoCampo = 0;
        object[] Attributi = info.GetCustomAttributes(false);

        if (Attributi.Length != 1)
          {
          IndiceAttributoCampo = -1;
          for (int Counter = 0; Counter < Attributi.Length; Counter++)
            {
            if (Attributi[Counter].GetType() == typeof(CampoAttribute))
              {
              IndiceAttributoCampo = Counter;
              break;
              }
            }

          if (IndiceAttributoCampo == -1)
            {
            string stringaDiErrori = "Non è stato specificato il nome del campo associato a '" + info.Name +
              "' per la classe '" + Oggetto.GetType().Name + "'";
            Errori.Errore(Oggetto, 85, stringaDiErrori, eTipoMessaggi.Debug);
            return true;
            }
          }

        string nomeCampo = ((CampoAttribute)Attributi[IndiceAttributoCampo]).NomeCampo;

        try
          {
          // GetOrdinal throws for a column the record lacks, turning a mapping to a missing column
          // into a false result with a named error.
          DR.GetOrdinal(nomeCampo);
          }
        catch (System.Exception)
          {
          string stringaDiErrori = "Errore: il Campo '" + nomeCampo + "' del database '" +
            GetNomeTabella(Oggetto.GetType()) + "' non è definito";
          Errori.Errore(Oggetto, 86, stringaDiErrori, eTipoMessaggi.Debug);
          return false;
          }

        // The match is on the field type's simple name, so nullable and enum fields fall to the
        // default case and fail the load. A NULL column gives the type's zero value: an empty
        // TimeSpan, a DateTime of 0 ticks, 0, an empty string, '\0' or false.
        switch (info.FieldType.Name)
          {
          case "TimeSpan":
            {
            // TimeSpan values are parsed from the column's text form.
            TimeSpan Ts = Convert.IsDBNull(DR[nomeCampo]) ? new TimeSpan(0) : TimeSpan.Parse(DR[nomeCampo].ToString());
            info.SetValue(Oggetto, Ts);
            }
            break;

          case "DateTime":
            {
            DateTime Dt = Convert.IsDBNull(DR[nomeCampo]) ? new DateTime(0) : Convert.ToDateTime(DR[nomeCampo]);
            info.SetValue(Oggetto, Dt);
            }
            break;

          case "Single":
            {
            float Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToSingle(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "Double":
            {
            double Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToDouble(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "Int16":
            {
            Int16 Value = Convert.IsDBNull(DR[nomeCampo]) ? (short)0 : Convert.ToInt16(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            // An Int16 or Int32 field named _ID, in any case, also sets Oggetto.Id, which is how a
            // load from a record alone gets its Id.
            if (info.Name.ToUpper() == "_ID")
              Oggetto.Id = Value;
            }
            break;

          case "Int32":
            {
            int Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToInt32(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            if (info.Name.ToUpper() == "_ID")
              Oggetto.Id = Value;
            }
            break;

          case "Int64":
            {
            Int64 Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToInt64(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "String":
          case "string":
            {
            string Value = Convert.IsDBNull(DR[nomeCampo]) ? "" : Convert.ToString(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "Char":
          case "char":
            {
            char Value = Convert.IsDBNull(DR[nomeCampo]) ? '\0' : Convert.ToChar(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "bool":
          case "Boolean":
            {
            var V = DR[nomeCampo];
            bool Value = Convert.IsDBNull(V) ? false : Convert.ToBoolean(V);

            info.SetValue(Oggetto, Value);
            }
            break;

          case "Image":
          case "Bitmap":
            {
            System.Drawing.Image Value = ImageFromDB(DR, nomeCampo);
            // A NULL image leaves the field unchanged rather than setting it to null.
            if (Value != null)
              info.SetValue(Oggetto, Value);
            }
            break;

          default:
            {
            string stringaDiErrori = "Errore di tipo non riconosciuto1: '" + info.FieldType.Name + "'";
            Errori.Errore(Oggetto, 86, stringaDiErrori, eTipoMessaggi.Critici);
            return false;
            }
          }
        return true;
        }
      catch (Exception)
        {
        // A conversion that throws, for instance a value too large for Int16, is reported here
        // with the field name and fails the load.
        string stringaDiErrori = "Errore di tipo non riconosciuto2: '" + info.Name + "'";
        Errori.Errore(Oggetto, 11, stringaDiErrori, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool CaricaCampo(DBObject Oggetto, FieldInfo info, DataRow DR)
      {
      // Same mapping as the IDataRecord version, for a DataRow. There is no column probe: a
      // missing column makes the DataRow indexer throw, which lands in the catch. An unknown field
      // type is logged as a debug message rather than a critical one.
      try
        {
        int IndiceAttributoCampo = 0;
        object[] Attributi = info.GetCustomAttributes(false);

        if (Attributi.Length != 1)
          {
          IndiceAttributoCampo = -1;
          for (int Counter = 0; Counter < Attributi.Length; Counter++)
            {
            if (Attributi[Counter].GetType() == typeof(CampoAttribute))
              {
              IndiceAttributoCampo = Counter;
              break;
              }
            }

          if (IndiceAttributoCampo == -1)
            {
            string stringaDiErrori = "Non è stato specificato il nome del campo associato a '" + info.Name +
              "' per la classe '" + Oggetto.GetType().Name + "'";
            Errori.Errore(Oggetto, 87, stringaDiErrori, eTipoMessaggi.Debug);
            return true;
            }
          }

        string nomeCampo = ((CampoAttribute)Attributi[IndiceAttributoCampo]).NomeCampo;

        switch (info.FieldType.Name)
          {
          case "TimeSpan":
            {
            TimeSpan Ts = Convert.IsDBNull(DR[nomeCampo]) ? new TimeSpan(0) : TimeSpan.Parse(DR[nomeCampo].ToString());
            info.SetValue(Oggetto, Ts);
            }
            break;

          case "DateTime":
            {
            DateTime Dt = Convert.IsDBNull(DR[nomeCampo]) ? new DateTime(0) : Convert.ToDateTime(DR[nomeCampo]);
            info.SetValue(Oggetto, Dt);
            }
            break;

          case "Single":
            {
            float Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToSingle(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "Double":
            {
            double Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToDouble(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "Int16":
            {
            Int16 Value = Convert.IsDBNull(DR[nomeCampo]) ? (short)0 : Convert.ToInt16(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            if (info.Name.ToUpper() == "_ID")
              Oggetto.Id = Value;
            }
            break;

          case "Int32":
            {
            int Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToInt32(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            if (info.Name.ToUpper() == "_ID")
              Oggetto.Id = Value;
            }
            break;

          case "Int64":
            {
            Int64 Value = Convert.IsDBNull(DR[nomeCampo]) ? 0 : Convert.ToInt64(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "String":
          case "string":
            {
            string Value = Convert.IsDBNull(DR[nomeCampo]) ? "" : Convert.ToString(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "char":
          case "Char":
            {
            char Value = Convert.IsDBNull(DR[nomeCampo]) ? '\0' : Convert.ToChar(DR[nomeCampo]);
            info.SetValue(Oggetto, Value);
            }
            break;

          case "bool":
          case "Boolean":
            {
            var V = DR[nomeCampo];
            bool Value = Convert.IsDBNull(V) ? false : Convert.ToBoolean(V);

            info.SetValue(Oggetto, Value);
            }
            break;

          case "Image":
          case "Bitmap":
            {
            // The DataRow overload of ImageFromDB is used here, which expects a byte array.
            System.Drawing.Image Value = ImageFromDB(DR, nomeCampo);
            if (Value != null)
              info.SetValue(Oggetto, Value);
            }
            break;

          default:
            {
            string stringaDiErrori = "Errore di tipo non riconosciuto3: '" + info.FieldType.Name + "'";
            Errori.Errore(Oggetto, 88, stringaDiErrori, eTipoMessaggi.Debug);
            return false;
            }
          }

        return true;
        }
      catch (Exception)
        {
        string stringaDiErrori = "Errore di tipo non riconosciuto4: '" + info.Name + "'";
        Errori.Errore(Oggetto, 12, stringaDiErrori, eTipoMessaggi.Critici);
        return false;
        }
      }

    /// <summary>
    /// Elimina TUTTI i record e le relative relazioni per il tipo specificato per il database impostato.
    /// </summary>
    /// <returns></returns>
    internal bool Clear(Type Tipo)
      {
      // Deletes every row of Tipo's table after clearing what depends on it. ClearRicorsivo first
      // handles the base tables and the relations, all driven by the subquery of this table's Ids,
      // and only then is the table itself emptied, so the subquery still finds the rows. There is
      // no catch here, so an exception from the final DELETE reaches the caller.
      string NomeTabella = GetNomeTabella(Tipo);
      string SelectSorgente = "SELECT Id FROM " + NomeTabella;

      if (!ClearRicorsivo(NomeTabella, SelectSorgente, Tipo))
        {
        return false;
        }

      DB_AccessBase DB = null;

      try
        {
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandText = "DELETE FROM " + NomeTabella;

        return DB.EseguiComando();
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    internal bool ClearRicorsivo(string TabellaSorgente, string SelectSorgente, Type TipoAttuale)
      {
      DB_AccessBase DB = null;
      try
        {
        // SelectSorgente is a subquery yielding the Ids of the rows being cleared. For a type with
        // a base other than DBObject the base part is handled first, then Clear clears the current
        // type's relations. Example, Clear(Cliente) with Cliente in Clienti and Persona in
        // Persone: Persona's relations are cleared for SELECT Id FROM Persone WHERE Id IN (SELECT
        // Id FROM Clienti), Persone rows with those Ids are deleted, Cliente's relations are
        // cleared, and Clear(Type) finally empties Clienti.
        Type TipoParentesco = TipoAttuale.BaseType;
        if (TipoParentesco != null && TipoParentesco != typeof(DBObject))
          {
          DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

          string SelectIdDaCancellare = null;
          string NomeTabella = GetNomeTabella(TipoParentesco);
          // When the base shares the source table's name, compared without case, the source
          // subquery is reused as is.
          if (NomeTabella.ToUpper() == TabellaSorgente.ToUpper())
            {
            SelectIdDaCancellare = SelectSorgente;
            }
          else
            {
            SelectIdDaCancellare = "SELECT Id FROM " + NomeTabella + " WHERE Id IN (" + SelectSorgente + ")";
            }


          if (!ClearRicorsivo(TabellaSorgente, SelectIdDaCancellare, TipoParentesco))
            {
            return false;
            }

          // No DELETE is issued when the base level uses the source table, since the caller
          // empties that table itself.
          if (NomeTabella != TabellaSorgente)
            {
            DB.Comando.CommandText = "DELETE FROM " + NomeTabella + " WHERE Id IN (" + SelectSorgente + ")";
            if (!DB.EseguiComando())
              {
              return false;
              }
            }

          }

        return Clear(TabellaSorgente, SelectSorgente, TipoAttuale);
        }
      catch (Exception ex)
        {
        Errori.Errore(13, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    /// <summary>
    /// Elimina tutti i dati del tipo precedentemente verificato e verifica se il tipo deriva dal DBObject, in quel caso chiama la ricorsiva
    /// </summary>
    /// <returns></returns>
    internal bool Clear(string TabellaSorgente, string SelectSorgente, Type TipoAttuale)
      {
      try
        {
        // For each valid field of TipoAttuale with a 1-1, 1-N or N-M attribute, runs the matching
        // clear method; N-1 fields and plain columns are not followed. When a field carries
        // several of these attributes, the first found in the order 1-1, 1-N, N-M decides. The
        // first failure returns false.
        FieldInfo[] Attributi = DBObject.GetAttributi(TipoAttuale);

        if (Attributi.Length == 0)
          {
          string stringaDiErrori = "Nessun Campo è stato trovato per la tabella " + GetNomeTabella(TipoAttuale);
          Errori.Errore(89, stringaDiErrori, eTipoMessaggi.Debug);
          }

        foreach (FieldInfo InfoAttributo in Attributi)
          {
          if (!DBObject.IsValidoAttributo(InfoAttributo, TipoAttuale))
            continue;

          object[] AttributiCampo = InfoAttributo.GetCustomAttributes(false);

          if (AttributiCampo.Length != 0)
            {
            object Attributo = null;

            if ((Attributo = DBObject.ContieneTipo(AttributiCampo, typeof(Relazione1_1Attribute))) == null &&
              (Attributo = DBObject.ContieneTipo(AttributiCampo, typeof(Relazione1_NAttribute))) == null &&
              (Attributo = DBObject.ContieneTipo(AttributiCampo, typeof(RelazioneN_MAttribute))) == null)
              continue;

            // Each relation is cleared by the method of its own kind: 1-1 target rows, 1-N
            // children, N-M bridge table.
            if (Attributo.GetType() == typeof(Relazione1_1Attribute))
              {
              if (!ClearRelazione1_1((Relazione1_1Attribute)Attributo, TabellaSorgente, SelectSorgente, TipoAttuale,
                InfoAttributo)) return false;
              }
            else if (Attributo.GetType() == typeof(Relazione1_NAttribute) &&
              !ClearRelazione1_N((Relazione1_NAttribute)Attributo, TabellaSorgente, SelectSorgente, TipoAttuale))
              return false;
            else if (Attributo.GetType() == typeof(RelazioneN_MAttribute) &&
              !ClearRelazioneN_M((RelazioneN_MAttribute)Attributo, TipoAttuale))
              return false;
            }
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(14, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool ClearRelazione1_1(Relazione1_1Attribute Relazione, string TabellaSorgente, string SelectSorgente,
      Type Tipo, FieldInfo InfoAttributo)
      {
      // Removes the 1-1 targets of the rows being cleared: target rows whose destination column
      // matches the source column of a source row in SelectSorgente. Only the first link is used.
      // The targets' own relations and base tables are cleared first through ClearRicorsivo, then
      // the rows are deleted. Example with source table Ordini, source column IdIndirizzo, target
      // table Indirizzi and destination column Id: DELETE FROM Indirizzi WHERE Id IN (SELECT
      // IdIndirizzo FROM Ordini WHERE Id IN (...)).
      DB_AccessBase DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

      try
        {
        if (Relazione == null)
          {
          Errori.AddErrore("Errore in ClearRelazione1_1().\n Relazione == null");
          return false;
          }

        string NomeTabella = GetNomeTabella(InfoAttributo.FieldType);
        string SelectDaCancellare = "SELECT Id FROM " + NomeTabella + " WHERE " +
          Relazione.ListaCollegamenti[0].CampoDestinazione + " IN (" + "SELECT " +
          Relazione.ListaCollegamenti[0].CampoSorgente?.ToString() + " FROM " + TabellaSorgente +
          " WHERE Id IN (" + SelectSorgente + "))";

        if (!ClearRicorsivo(NomeTabella, SelectDaCancellare, InfoAttributo.FieldType))
          {
          return false;
          }

        DB.Comando.CommandText = "DELETE FROM " + NomeTabella + " WHERE " +
          Relazione.ListaCollegamenti[0].CampoDestinazione + " IN (" + "SELECT " +
          Relazione.ListaCollegamenti[0].CampoSorgente?.ToString() + " FROM " + TabellaSorgente +
          " WHERE Id IN (" + SelectSorgente + "))";

        return DB.EseguiComando();
        }
      catch (Exception ex)
        {
        Errori.Errore(15, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    private bool ClearRelazione1_N(Relazione1_NAttribute Relazione, string TabellaSorgente, string SelectSorgente,
      Type TipoAttuale)
      {
      // Removes the 1-N children of the rows being cleared, that is destination rows whose
      // destination column holds a source value of those rows. GetNomeTabella(Type, Campo) may
      // return a join, Own INNER JOIN Base ON Own.Id=Base.Id, when a base class declares the
      // destination column; the text before the first space is then the destination type's own
      // table.
      DB_AccessBase DB = null;

      try
        {
        if (Relazione == null)
          {
          Errori.AddErrore("Errore in ClearRelazione1_N().\n Relazione == null");
          return false;
          }

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        string NomeCampoDestinazione = Relazione.ListaCollegamenti[0].CampoDestinazione;
        string TabellaDestinazione = GetNomeTabella(Relazione.TipoDestinazione, NomeCampoDestinazione);
        string NomeTabellaInternaCoinvolta = "";
        if (TabellaDestinazione.Contains(" "))
          {
          NomeTabellaInternaCoinvolta = TabellaDestinazione.Substring(0, TabellaDestinazione.IndexOf(" "));
          }
        else
          {
          NomeTabellaInternaCoinvolta = TabellaDestinazione;
          }

        // The selected Id is qualified with the own table's name so that it stays unambiguous
        // inside the join.
        string SelectDaCancellare = "SELECT " + NomeTabellaInternaCoinvolta + ".Id FROM " + TabellaDestinazione +
          " WHERE " + NomeCampoDestinazione + " IN (SELECT " + Relazione.ListaCollegamenti[0].CampoSorgente?.ToString() +
          " FROM " + TabellaSorgente + " WHERE Id IN (" + SelectSorgente + "))";
        if (!ClearRicorsivo(TabellaDestinazione, SelectDaCancellare, Relazione.TipoDestinazione))
          return false;

        // Without a join the children are deleted directly by their destination column; with a
        // join they are deleted from the own table by Id through the joined selection.
        if (TabellaDestinazione.ToUpper() == NomeTabellaInternaCoinvolta.ToUpper())
          {
          DB.Comando.CommandText = "DELETE FROM " + NomeTabellaInternaCoinvolta + " WHERE " +
            Relazione.ListaCollegamenti[0].CampoDestinazione + " IN (SELECT " +
            Relazione.ListaCollegamenti[0].CampoSorgente?.ToString() + " FROM " + TabellaSorgente + " WHERE Id IN (" +
            SelectSorgente + "))";
          }
        else
          {
          DB.Comando.CommandText = "DELETE FROM " + NomeTabellaInternaCoinvolta + " WHERE Id IN (" + SelectDaCancellare +
            ")";
          }

        return DB.EseguiComando();
        }
      catch (Exception ex)
        {
        Errori.Errore(16, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    private bool ClearRelazioneN_M(RelazioneN_MAttribute Relazione, Type TipoOggetto)
      {
      // The relation must initialize before its bridge table name is read; then every row of the
      // bridge table is deleted, whatever source rows are being cleared.
      DB_AccessBase DB = null;
      try
        {
        if (!Relazione.InizializzataRelazione(StringaDiConnessione, TipoOggetto))
          {
          return false;
          }

        string Tabella_Relazione = Relazione.Tabella_Relazione;

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandText = "DELETE FROM " + Tabella_Relazione;

        return DB.EseguiComando();
        }
      catch (Exception ex)
        {
        Errori.Errore(17, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    private FieldInfo GetAttributo(Type TipoClasse, eTipoDato Tipo, string Nome)
      {
      // Instance wrapper that turns an exception from the static lookup into a recorded error and
      // null.
      try
        {
        return GetAttributoStatic(TipoClasse, Tipo, Nome);
        }
      catch (Exception ex)
        {
        Errori.Errore(18, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    internal static FieldInfo GetAttributoStatic(Type TipoClasse, eTipoDato Tipo, string Nome)
      {
      // Finds the field a link refers to, searching the deepest base type first and then each
      // derived level, so a name declared at several levels resolves to the base's field.
      // TD_Attributo matches the field name, TD_Campo the column name from CampoAttribute or from
      // the first link of a 1-1 or N-1 relation; both ignore case. TD_Valore never names a field
      // and always gives null. A miss is logged to cSetup unless IsChiamataInterna reports an
      // internal call.
      Type TipoParent = TipoClasse.BaseType;

      if (TipoParent != null && TipoParent != typeof(DBObject))
        {
        FieldInfo FI = GetAttributoStatic(TipoParent, Tipo, Nome);
        if (FI != null) return FI;
        }

      FieldInfo[] Attributi = DBObject.GetAttributi(TipoClasse);

      switch (Tipo)
        {
        case eTipoDato.TD_Valore:
          {
          if (!DBObject_Utils.IsChiamataInterna())
            cSetup.AddErrore("Errore in GetAttributo().\nClasse:" + TipoClasse + "\nNome:" + Nome);
          return null;
          }

        case eTipoDato.TD_Attributo:
          {
          foreach (FieldInfo Attributo in Attributi)
            {
            if (Attributo.Name.ToUpper() == Nome.ToUpper())
              return Attributo;
            }
          }
          break;

        case eTipoDato.TD_Campo:
          {
          foreach (FieldInfo Attributo in Attributi)
            {
            object[] AttributiCampo = Attributo.GetCustomAttributes(typeof(CampoAttribute), false);
            string Name = null;

            if (AttributiCampo.Length != 0)
              {
              Name = ((CampoAttribute)AttributiCampo[0]).NomeCampo;
              }
            else
              {
              AttributiCampo = Attributo.GetCustomAttributes(typeof(Relazione1_1Attribute), false);
              if (AttributiCampo.Length != 0)
                {
                Name = ((Relazione1_1Attribute)AttributiCampo[0]).ListaCollegamenti[0].CampoSorgente.ToString();
                }
              else
                {
                AttributiCampo = Attributo.GetCustomAttributes(typeof(RelazioneN_1Attribute), false);
                if (AttributiCampo.Length != 0)
                  {
                  Name = ((RelazioneN_1Attribute)AttributiCampo[0]).ListaCollegamenti[0].CampoSorgente.ToString();
                  }
                }
              }

            if (Name != null && Name.ToUpper() == Nome.ToUpper())
              return Attributo;
            }
          }
          break;
        }
      if (!DBObject_Utils.IsChiamataInterna()) cSetup.AddErrore("Errore in GetAttributo");

      return null;
      }

    private string GetCampoDaAttributo(Type Tipo, string NomeAttributo)
      {
      // Maps a field name, compared without case, to the column in its CampoAttribute; every
      // caller in this class passes _Id to learn the key column. A field without CampoAttribute,
      // or an unknown name, gives null and a debug note.
      try
        {
        foreach (FieldInfo Attributo in DBObject.GetAttributi(Tipo))
          {
          if (Attributo.Name.ToUpper() != NomeAttributo.ToUpper())
            continue;

          foreach (object InfoAttributo in Attributo.GetCustomAttributes(false))
            {
            if (InfoAttributo.GetType() == typeof(CampoAttribute))
              {
              return ((CampoAttribute)InfoAttributo).NomeCampo;
              }
            }
          }
        string stringaDiErrori = "Non è stato definito alcun campo della tabella del database per il campo di nome '" +
          NomeAttributo + "' per il tipo '" + Tipo.ToString() + "'";
        Errori.Errore(90, stringaDiErrori, eTipoMessaggi.Debug);
        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(20, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    private string GetCampoEstesoDaAttributo(Type Tipo, string NomeAttributo)
      {
      // Qualifies the column with the table name, giving Clienti.Id for a type with table Clienti
      // whose _Id field maps to Id; the qualified form stays unambiguous when a query joins own
      // and base tables. Gives null when the field has no column.
      try
        {
        string NomeCampo = GetCampoDaAttributo(Tipo, NomeAttributo);
        if (NomeCampo == null)
          return null;

        return GetNomeTabella(Tipo) + "." + NomeCampo;
        }
      catch (Exception ex)
        {
        Errori.Errore(21, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    /// <summary>
    /// Per un determinato tipo verifica se è presente il campo indicato
    /// </summary>
    /// <param name="Tipo"></param>
    /// <param name="Campo"></param>
    /// <returns></returns>
    internal string GetNomeTabella(Type Tipo, string Campo)
      {
      // Gives the FROM clause needed to reach column Campo from Tipo: Tipo's table alone when the
      // column is declared there, or a join with the base table that declares it. Example: Cliente
      // in Clienti, with Nome declared by Persona in Persone, gives Clienti INNER JOIN Persone ON
      // Clienti.Id=Persone.Id. A column found at no level gives null; the table names are compared
      // without case.
      string TabellaFrom = GetNomeTabella(Tipo);
      string TabellaVerificata = "";

      try
        {
        TabellaVerificata = GetNomeTabellaRicorsiva(Tipo, Campo);
        if (TabellaVerificata == null) 
          {
          return null;
          }

        if (TabellaVerificata == null)
          {
          Errori.AddErrore("Errore in GetNomeTabella(). \n Tipo:'" + Tipo.Name + "' Campo:'" + Campo + "'");
          }

        if (TabellaVerificata != null && TabellaVerificata.ToUpper() == TabellaFrom.ToUpper())
          return TabellaVerificata;
        else 
          return TabellaFrom + " INNER JOIN " + TabellaVerificata + " ON " + TabellaFrom + ".Id=" + TabellaVerificata + ".Id";
        }
      catch (Exception ex)
        {
        Errori.Errore(1381, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }
      }

    /// <summary>
    /// Per un determinato tipo verifica se è presente il campo indicato
    /// </summary>
    /// <param name="Tipo"></param>
    /// <param name="Campo"></param>
    /// <returns></returns>
    internal string GetNomeTabellaSelect(Type Tipo, string Campo)
      {
      // Select-list counterpart of GetNomeTabella(Type, Campo): Clienti.* when the column is in
      // Tipo's own table, Clienti.*,Persone.* when it needs the join, and null when no level
      // declares it.
      string TabellaFrom = GetNomeTabella(Tipo);
      string TabellaVerificata = "";

      try
        {
        TabellaVerificata = GetNomeTabellaRicorsiva(Tipo, Campo);
        if (TabellaVerificata == null)
          {
          return null;
          }
        else if (TabellaVerificata.ToUpper() == TabellaFrom.ToUpper())
          {
          return TabellaVerificata + ".*";
          }
        else
          {
          return TabellaFrom + ".*," + TabellaVerificata + ".*";
          }
        }
      catch (Exception ex)
        {
        Errori.Errore(1382, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }

      }

    /// <summary>
    /// Per un determinato tipo verifica se è presente il campo indicato
    /// </summary>
    /// <param name="Tipo"></param>
    /// <param name="Campo"></param>
    /// <returns></returns>
    internal string GetNomeTabellaRicorsiva(Type Tipo, string Campo)
      {
      try
        {
        // Returns the table of the first level, searching from the deepest base type down to Tipo,
        // that declares Campo either as a CampoAttribute column or as the first link source of a
        // 1-1 or N-1 relation, compared without case; null when none does.
        Type TipoParent = Tipo.BaseType;

        if (TipoParent != null && TipoParent != typeof(DBObject))
          {
          string Tabella = GetNomeTabellaRicorsiva(TipoParent, Campo);
          if (Tabella != null)
            return Tabella;
          }

        FieldInfo[] Attributi = DBObject.GetAttributi(Tipo);

        if (Attributi == null)
          {
          return null;
          }

        foreach (FieldInfo Attributo in Attributi)
          {
          foreach (object InfoAttributo in Attributo.GetCustomAttributes(false))
            {
            if (InfoAttributo.GetType() == typeof(CampoAttribute))
              {
              if (((CampoAttribute)InfoAttributo).NomeCampo.ToUpper() != Campo.ToUpper())
                continue;
              }
            else if (InfoAttributo.GetType() == typeof(Relazione1_1Attribute) ||
              InfoAttributo.GetType() == typeof(RelazioneN_1Attribute))
              {
              if (((string)((RelazioneAttribute)InfoAttributo).ListaCollegamenti[0].CampoSorgente).ToUpper() !=
                Campo.ToUpper())
                continue;
              }
            else
              continue;

            return GetNomeTabella(Tipo);
            }
          }

        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(1383, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }
      }

    private bool GetTipoCampo(string NomeTabella, string NomeCampo, ref DbType Tipo)
      {
      try
        {
        // Only a SQL Server Compact database leads to a query, on INFORMATION_SCHEMA.COLUMNS with
        // the names passed as parameters; Access gives false at once and the SQL Server kinds give
        // false with an error.
        switch (TipoDatabase)
          {
          case cTipoDatabase.eTipoDatabase.Access:
            return false;

          case cTipoDatabase.eTipoDatabase.SQLServer_File:
          case cTipoDatabase.eTipoDatabase.SQLServer:
            Errori.AddErrore("Errore in GetTipoCampo().\n Funzione non definita per SQLServer");
            return false;

          case cTipoDatabase.eTipoDatabase.SQLServerCE:
            SqlCeConnection SQC = new SqlCeConnection(StringaDiConnessione);
            String NomeFileDatabase = SQC.Database.Substring(1 + SQC.Database.LastIndexOf('\\'));

            DB_AccessBase DB = null;
            try
              {
              DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, Connessione, Transazione);

              DB.Comando.CommandText = "SELECT DATA_TYPE FROM " +
                "INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@NomeTabella AND COLUMN_NAME=@NomeCampo";
              DB.AddParametro("@NomeTabella", typeof(string), NomeFileDatabase);
              DB.AddParametro("@NomeCampo", typeof(string), NomeCampo);

              if (!DB.EseguiComando()) return false;
              if (DB.HasRows && DB.Risultati.Read())
                {
                List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
                DB.Dispose(); DB = null;

                foreach (var Record in Records)
                  {
                  DbType TipoLetto;
                  TipoLetto = (DbType)((SqlCeUpdatableRecord)Record)[0];
                  return true;
                  }
                }
              }
            catch (Exception)
              {
              }
            finally
              {
              if (DB != null)
                DB.Dispose();
              }
            return false;
          }

        return false;
        }
      catch (Exception ex)
        {
        Errori.Errore(23, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    internal static bool IsDerivatoDa(Type TipoBase, Type TipoDerivato)
      {
      // Strict ancestry test: the walk starts at TipoDerivato's parent, so a type is never derived
      // from itself. Example: IsDerivatoDa(Persona, Cliente) is true when Cliente derives from
      // Persona, while IsDerivatoDa(Persona, Persona) is false.
      Type TipoParent = TipoDerivato.BaseType;
      while (TipoParent != null)
        {
        if (TipoParent == TipoBase)
          {
          return true;
          }

        TipoParent = TipoParent.BaseType;
        }
      return false;
      }

    private DBObject CaricaElementoInListaNEW(Type TipoBase, int Id)
      {
      // Tries to load Id as an instance of a class derived from TipoBase. A class is tried while
      // nothing is loaded yet or when it derives from the type of the object already loaded, and
      // exceptions from a try are ignored. When no derived class loads, TipoBase itself is loaded,
      // and null means that failed too.
      DBObject Ogg = null;
      DBObject Candidato = null;
      try
        {
        foreach (Type T in DBObject.GetDBClass(false))
          {
          if (IsDerivatoDa(TipoBase, T))
            {
            if (Ogg == null || IsDerivatoDa(Ogg.GetType(), T))
              {
              try
                {
                if (Ogg == null)
                  {
                  Ogg = (DBObject)Activator.CreateInstance(T);
                  Ogg.StringaDiConnessione = this.StringaDiConnessione;
                  if (!Carica(Ogg, Id, Ogg.GetType()))
                    Ogg = null;
                  }
                else
                  {
                  Candidato = (DBObject)Activator.CreateInstance(T);
                  Candidato.StringaDiConnessione = this.StringaDiConnessione;
                  if (Carica(Candidato, Id, Ogg.GetType()))
                    {
                    Ogg = Candidato;
                    }
                  }
                }
              catch (Exception)
                {
                //Va sempre in errore perchè la selezione fatta nel but confronta id che non esistono
                }
              }
            }
          }
        if (Ogg != null) return Ogg;

        Ogg = (DBObject)Activator.CreateInstance(TipoBase);
        Ogg.StringaDiConnessione = this.StringaDiConnessione;
        if (Carica(Ogg, Id, Ogg.GetType())) return Ogg;
        else return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(25, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    private DBObject CaricaElementoInLista(Type TipoBase, int Id)
      {
      // Finds the most specific class for an Id. Every class derived from TipoBase that has a
      // table is checked for a row with that Id while nothing was found yet, or when it derives
      // from the class already found; a hit replaces the object with a fresh instance of that
      // class. Example with Cliente deriving from Persona, ClienteVip from Cliente, and Id 4 in
      // all tables: whichever of Cliente and ClienteVip comes first, ClienteVip is the result. If
      // no derived class has the row, TipoBase itself is loaded.
      DBObject Ogg = null;
      DB_AccessBase DB = null;
      try
        {
        foreach (Type T in DBObject.GetDBClass(false))
          {
          if (IsDerivatoDa(TipoBase, T) && !string.IsNullOrEmpty(GetNomeTabella(T)))
            {
            if (Ogg == null || IsDerivatoDa(Ogg.GetType(), T))
              {
              try
                {
                DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
                DB.Comando.CommandType = CommandType.Text;
                DB.Comando.CommandText = "SELECT Id FROM " + GetNomeTabella(T) + " WHERE ";
                DB.AddFilterWhere("Id", "=", Id);

                // A failing command aborts the whole search with null, unlike a missing row, which
                // only moves on to the next class.
                if (!DB.EseguiComando()) return null;
                if (!DB.HasRows || !DB.Risultati.Read())
                  {
                  continue;
                  }
                }
              catch (Exception)
                {
                //Va sempre in errore perchè la selezione fatta nel but confronta id che non esistono
                continue;
                }
              finally
                {
                if (DB != null)
                  DB.Dispose();
                }

              Ogg = (DBObject)Activator.CreateInstance(T);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;
              Carica(Ogg, Id, Ogg.GetType());
              }
            }
          }
        if (Ogg != null) return Ogg;

        Ogg = (DBObject)Activator.CreateInstance(TipoBase);
        Ogg.StringaDiConnessione = this.StringaDiConnessione;
        if (Carica(Ogg, Id, Ogg.GetType()))
          return Ogg;
        else
          return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(25, "Tipo:'" + TipoBase.Name + "'\n" + ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      finally
        {
        if (DB != null)
          {
          DB.Dispose();
          }
        }
      }

    private bool CaricaRelazione1_N(Relazione1_NAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto)
      {
      DBObject Ogg = null;
      IList Lista = null;
      IDictionary Dizionario = null;

      DB_AccessBase DB = null;
      try
        {
        // Loads the children of a 1-N relation into a new container of the field's declared type.
        // LeggiRelazione runs a query on the destination table filtered by link values taken from
        // Oggetto; each resulting Id is loaded through CaricaElementoInLista, so a child may come
        // back as a subclass of the destination type. When the query returns no rows the field is
        // left untouched.
        if (Relazione == null)
          {
          Errori.AddErrore("Errore in CaricaRelazione1_N().\n Relazione == null");
          return false;
          }

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        bool Esteso = false;
        if (!LeggiRelazione(ref DB, Relazione, Oggetto, ref Esteso)) return false;

        if (DB.HasRows)
          {
          string NomeCampoDestinazione = "";

          // Esteso means the FROM clause is a join, so the key column is looked up in its
          // table-qualified form.
          if (Esteso)
            NomeCampoDestinazione = GetCampoEstesoDaAttributo(Relazione.TipoDestinazione, "_Id");
          else
            NomeCampoDestinazione = GetCampoDaAttributo(Relazione.TipoDestinazione, "_Id");

          if (NomeCampoDestinazione == null) return false;

          if (InfoAttributo.FieldType.GetInterface("IList") != null)
            {
            Lista = (IList)Activator.CreateInstance(InfoAttributo.FieldType);
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose(); DB = null;

            foreach (var Record in Records)
              {
              int Id = 0;
              try
                {
                // If the record does not know the computed column name, the plain Id column is
                // read instead.
                Id = Convert.ToInt32(Record[NomeCampoDestinazione]);
                }
              catch (Exception)
                {
                Id = Convert.ToInt32(Record["Id"]);
                }
              Ogg = CaricaElementoInLista(Relazione.TipoDestinazione, Id);
              // A child that fails to load is logged and left out; the relation still counts as
              // loaded.
              if (Ogg == null)
                {
                string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' l'istanza di Id='" +
                  Id.ToString() + "' non è stata caricata.";
                Errori.Errore(Oggetto, 91, stringaDiErrori, eTipoMessaggi.Debug);
                }
              else
                Lista.Add(Ogg);
              }
            InfoAttributo.SetValue(Oggetto, Lista);
            }
          else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
            {
            FieldInfo[] Attributi = DBObject.GetAttributi(Relazione.TipoDestinazione);
            Dizionario = (IDictionary)Activator.CreateInstance(InfoAttributo.FieldType);
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose(); DB = null;

            foreach (var Record in Records)
              {
              int Id = 0;
              try
                {
                Id = Convert.ToInt32(Record[NomeCampoDestinazione]);
                }
              catch (Exception)
                {
                Id = Convert.ToInt32(Record["Id"]);
                }
              Ogg = CaricaElementoInLista(Relazione.TipoDestinazione, Id);
              if (Ogg == null)
                {
                string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' l'istanza di Id='" +
                  Id.ToString() + "' non è stata caricata.";
                Errori.Errore(Oggetto, 92, stringaDiErrori, eTipoMessaggi.Debug);
                continue;
                }

              // The dictionary key is the child's value for the column named by CampoChiave. A
              // child without a key value is skipped, and a repeated key keeps the child read
              // last.
              object ValoreChiave = DBObject_Utils.GetValoreAttributoDaCampo(Ogg, Attributi, Relazione.CampoChiave);
              if (ValoreChiave == null)
                {
                string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' per il tipo '" +
                  Oggetto.GetType().ToString() + "' la chiave '" + Relazione.CampoChiave +
                  "' per il dizionario usato come attributo di destinazione non è stata trovata";
                Errori.Errore(Oggetto, 93, stringaDiErrori, eTipoMessaggi.Debug);
                continue;
                }

              if (Dizionario.Contains(ValoreChiave))
                {
                Dizionario.Remove(ValoreChiave);
                }

              Dizionario.Add(ValoreChiave, Ogg);
              }
            InfoAttributo.SetValue(Oggetto, Dizionario);
            }
          else
            {
            string stringaDiErrori = "Come contenitore di una relazione 1-N deve essere usato una classe che " +
              "implementi 'IList' o 'IDictionary'";
            Errori.Errore(Oggetto, 94, stringaDiErrori, eTipoMessaggi.Critici);
            return false;
            }
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 26, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    internal string GetCampoDaAttributo(FieldInfo FI)
      {
      // Column name from the field's CampoAttribute; a field without one yields null and adds an
      // error entry.
      try
        {
        foreach (object Attributo in FI.GetCustomAttributes(false))
          {
          if (Attributo.GetType() == typeof(CampoAttribute))
            {
            return ((CampoAttribute)Attributo).NomeCampo;
            }
          }
        Errori.AddErrore("Errore in GetCampoDaAttributo(). ");
        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(1390, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }
      }

    internal bool CaricaTypeExtra(DBObject Oggetto, int Id, Type TipoOggettoInRelazione, int IdOggettoInRelazione,
      string NomeTabellaPonte)
      {
      DB_AccessBase DB = null;
      Type TipoBase = Oggetto.GetType().BaseType;
      try
        {
        // Needs a type with a base other than DBObject. The base part is loaded by Id; the bridge
        // row matching both Ids then fills the fields whose column name is identical to a result
        // column, except the bridge row's own Id.
        if (TipoBase == null || TipoBase == typeof(DBObject))
          {
          Errori.AddErrore("Errore in CaricaTypeExtra().\n TipoBase non definito");
          return false;
          }

        // Carica with TipoBase loads every level up to the base, and PostCaricamento does not run
        // there because TipoBase differs from the runtime type; it runs once at the end of this
        // method instead.
        if (!Carica(Oggetto, Id, TipoBase))
          {
          return false;
          }

        // The bridge row is found by the column for the related object's type, holding
        // IdOggettoInRelazione, and the column for this object's type, holding Oggetto.Id.
        string CampoSorgente = RelazioneN_MAttribute.GetCampoSorgente(TipoOggettoInRelazione);
        string CampoDestinazione = RelazioneN_MAttribute.GetCampoDestinazione(Oggetto.GetType());

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandText = "SELECT * FROM " + NomeTabellaPonte + " WHERE ";
        DB.AddFilterWhere(CampoSorgente, "=", IdOggettoInRelazione);
        DB.Comando.CommandText += " AND ";
        DB.AddFilterWhere(CampoDestinazione, "=", Oggetto.Id);

        if (!DB.EseguiComando()) return false;
        if (!DB.HasRows || !DB.Risultati.Read())
          {
          Errori.AddErrore("Errore in CaricaTypeExtra().\n Comando:\n" + DB.Comando.CommandText);
          return false;
          }
        else
          {
          IDataRecord IDr = DB.Risultati;
          FieldInfo[] AttributiDaImpostare = DBObject.GetAttributi(Oggetto.GetType());

          for (int Campo = 0; Campo < IDr.FieldCount; Campo++)
            {
            foreach (FieldInfo Attributo in AttributiDaImpostare)
              {
              // Column names are matched to CampoAttribute names exactly, while the Id column is
              // excluded whatever its case; the raw value is assigned without conversion.
              if (IDr.GetName(Campo).ToUpper() != "ID" && GetCampoDaAttributo(Attributo) == IDr.GetName(Campo))
                {
                Attributo.SetValue(Oggetto, IDr.GetValue(Campo));
                }
              }
            }

          bool Esito = Oggetto.PostCaricamento();
          Oggetto._Modificato = false;
          return Esito;
          }
        }
      catch (Exception ex)
        {
        Errori.Errore(1384, ex.ToString(), eTipoMessaggi.Debug);
        return false;
        }
      finally
        {
        // The modified flag is cleared on every exit, successful or not.
        Oggetto._Modificato = false;
        if (DB != null)
          DB.Dispose();
        }

      }

    internal int GetNewId(string Tabella)
      {
      // Next Id for a table given by name, used by SalvaRelazioneN_M for bridge tables: MAX(Id)+1,
      // 1 when the table is empty, and -1 when the query fails, returns no row, throws or the
      // maximum is negative. Example: a bridge table whose highest Id is 9 gives 10.
      DB_AccessBase DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
      try
        {
        string stringaSql = "SELECT MAX(Id) AS Id FROM " + Tabella;

        DB.Comando.CommandText = stringaSql;
        if (!DB.EseguiComando()) return -1;

        if (!DB.HasRows || !DB.Risultati.Read()) return -1;
        var Val = DB.Risultati["Id"];
        if (Convert.IsDBNull(Val))
          return 1;
        else
          {
          int Numero = int.Parse(Val.ToString());
          if (Numero < 0)
            return -1;

          return Numero + 1;
          }
        }
      catch (Exception ex)
        {
        Errori.Errore(1385, ex.ToString(), eTipoMessaggi.Debug);
        return -1;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    private bool CaricaRelazioneN_M(RelazioneN_MAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto)
      {
      DB_AccessBase DB = null;
      DBObject Ogg = null;
      DBObject VoceExtra = null;
      IList Lista = null;
      IDictionary Dizionario = null;
      try
        {
        // Loads the objects linked to Oggetto through the relation's bridge table. For each bridge
        // row the destination Id is read from the destination column and the object is loaded in
        // full; when TipoOggettoExtra is set, the object is carried into an instance of that type
        // and the bridge row's remaining columns fill its extra fields. An empty list or
        // dictionary is stored as null, while no bridge rows at all leave the field untouched.
        if (Relazione == null)
          {
          Errori.AddErrore("Errore in CaricaRelazioneN_M.\n Relazione == null");
          return false;
          }

        // Initialization must succeed before Tabella_Relazione and the relation's column names are
        // used.
        if (!Relazione.InizializzataRelazione(StringaDiConnessione, Oggetto.GetType()))
          {
          return false;
          }
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

        bool Esteso = false;
        if (!LeggiRelazione(ref DB, Relazione, Oggetto, ref Esteso)) return false;
        if (DB.HasRows)
          {
          // The destination's key column is only checked for existence here; the Id itself comes
          // from the bridge column named by GetCampoDestinazione.
          string NomeCampoDestinazione = GetCampoDaAttributo(Relazione.TipoDestinazione, "_Id");
          if (NomeCampoDestinazione == null) return false;

          if (InfoAttributo.FieldType.GetInterface("IList") != null)
            {
            Lista = (IList)Activator.CreateInstance(InfoAttributo.FieldType);
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose(); DB = null;

            foreach (var Record in Records)
              {
              int Id = Convert.ToInt32(Record[Relazione.GetCampoDestinazione()]);
              Ogg = (DBObject)Activator.CreateInstance(Relazione.TipoDestinazione);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;

              if (false == Carica(Ogg, Id, Ogg.GetType()) || Ogg == null)
                {
                string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' l'istanza di Id='" +
                  Id.ToString() + "' non è stata caricata.";
                Errori.Errore(Oggetto, 98, stringaDiErrori, eTipoMessaggi.Debug);
                }
              else
                {
                if (Relazione.TipoOggettoExtra != null)
                  {
                  VoceExtra = (DBObject)Activator.CreateInstance(Relazione.TipoOggettoExtra);
                  VoceExtra.StringaDiConnessione = this.StringaDiConnessione;
                  // If CopiaIn reports failure the item is logged and left out; otherwise the
                  // extra columns are filled in and the extra instance is stored instead of the
                  // loaded object.
                  if (!Ogg.CopiaIn(VoceExtra, false))
                    {
                    string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione +
                      "' per l'istanza di Id='" + Id.ToString() + "non è stato possibile copiare le proprietà extra.";
                    Errori.Errore(Oggetto, 99, stringaDiErrori, eTipoMessaggi.Debug);
                    }
                  else
                    {
                    CaricoProprietaExtra(Relazione, Record, Oggetto, VoceExtra);
                    Lista.Add(VoceExtra);
                    }
                  }
                else
                  {
                  Lista.Add(Ogg);
                  }
                }
              }
            if (Lista.Count > 0)
              {
              InfoAttributo.SetValue(Oggetto, Lista);
              }
            else
              {
              InfoAttributo.SetValue(Oggetto, null);
              }
            }
          else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
            {

            FieldInfo[] Attributi = null;
            // The key is read from the extra type's fields when one is configured, because the
            // extra instance is what the dictionary stores.
            if (Relazione.TipoOggettoExtra == null)
              {
              Attributi = DBObject.GetAttributi(Relazione.TipoDestinazione);
              }
            else
              {
              Attributi = DBObject.GetAttributi(Relazione.TipoOggettoExtra);
              }
            Dizionario = (IDictionary)Activator.CreateInstance(InfoAttributo.FieldType);
            List<IDataRecord> Records = DB.Risultati.Cast<IDataRecord>().ToList();
            DB.Dispose(); DB = null;

            foreach (var Record in Records)
              {
              string nomeCampo = Relazione.GetCampoDestinazione();
              int Id = Convert.ToInt32(Record[nomeCampo]);
              Ogg = (DBObject)Activator.CreateInstance(Relazione.TipoDestinazione);
              Ogg.StringaDiConnessione = this.StringaDiConnessione;
              if (false == Carica(Ogg, Id, Ogg.GetType()) || Ogg == null)
                {
                string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' l'istanza di Id='" +
                  Id.ToString() + "' non è stata caricata.";
                Errori.Errore(Oggetto, 100, stringaDiErrori, eTipoMessaggi.Debug);
                continue;
                }

              if (Relazione.TipoOggettoExtra == null)
                {
                object ValoreChiave =
                  DBObject_Utils.GetValoreAttributoDaCampo(Ogg, Attributi, Relazione.CampoChiave);
                if (ValoreChiave == null)
                  {
                  string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' per il tipo '" +
                    Oggetto.GetType().ToString() + "' la chiave '" + Relazione.CampoChiave +
                    "' per il dizionario usato come attributo di destinazione non è stata trovata";
                  Errori.Errore(Oggetto, 101, stringaDiErrori, eTipoMessaggi.Debug);
                  continue;
                  }

                // A repeated key keeps the item read last.
                if (Dizionario.Contains(ValoreChiave))
                  {
                  Dizionario.Remove(ValoreChiave);
                  }

                Dizionario.Add(ValoreChiave, Ogg);
                }
              else
                {
                VoceExtra = (DBObject)Activator.CreateInstance(Relazione.TipoOggettoExtra);
                VoceExtra.StringaDiConnessione = this.StringaDiConnessione;
                if (!Ogg.CopiaIn(VoceExtra, false))
                  {
                  string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione +
                    "' per l'istanza di Id='" + Id.ToString() + "non è stato possibile copiare le proprietà extra.";
                  Errori.Errore(Oggetto, 102, stringaDiErrori, eTipoMessaggi.Debug);
                  continue;
                  }

                CaricoProprietaExtra(Relazione, Record, Oggetto, VoceExtra);

                object ValoreChiave = DBObject_Utils.GetValoreAttributoDaCampo(VoceExtra, Attributi, Relazione.CampoChiave);
                if (ValoreChiave == null)
                  {
                  string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione + "' per il tipo '" +
                    Oggetto.GetType().ToString() + "' la chiave '" + Relazione.CampoChiave +
                    "' per il dizionario usato come attributo di destinazione non è stata trovata";
                  Errori.Errore(Oggetto, 103, stringaDiErrori, eTipoMessaggi.Debug);
                  continue;
                  }

                if (Dizionario.Contains(ValoreChiave))
                  {
                  Dizionario.Remove(ValoreChiave);
                  }

                Dizionario.Add(ValoreChiave, VoceExtra);
                }
              }
            if (Dizionario.Count > 0)
              {
              InfoAttributo.SetValue(Oggetto, Dizionario);
              }
            else
              {
              InfoAttributo.SetValue(Oggetto, null);
              }
            }
          else
            {
            string stringaDiErrori = "Come contenitore di una relazione 1-N deve essere usato una classe che " +
              "implementi 'IList' o 'IDictionary'";
            Errori.Errore(Oggetto, 104, stringaDiErrori, eTipoMessaggi.Critici);
            return false;
            }
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 27, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    private FieldInfo GetAttributoDaCampo(Type Tipo, string NomeCampo)
      {
      // Case-insensitive lookup of the field whose CampoAttribute names the column; relation
      // fields are not considered. A miss adds an error entry and gives null.
      try
        {
        foreach (FieldInfo Attributo in DBObject.GetAttributi(Tipo))
          {
          foreach (object InfoAttributo in Attributo.GetCustomAttributes(false))
            {
            if (InfoAttributo.GetType() == typeof(CampoAttribute))
              {
              if (((CampoAttribute)InfoAttributo).NomeCampo.ToUpper() == NomeCampo.ToUpper())
                {
                return Attributo;
                }
              }
            }
          }
        Errori.AddErrore("Errore in GetAttributoDaCampo(). \n Tipo:'" + Tipo.Name + "' Nome Nome Campo:'" + NomeCampo +
          "'");
        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(1389, ex.ToString(), eTipoMessaggi.Debug);
        return null;
        }
      }

    private bool CaricoProprietaExtra(RelazioneN_MAttribute Relazione, IDataRecord DR, DBObject Oggetto,
      DBObject VoceExtra)
      {
      // Copies the bridge row's own columns into VoceExtra: every column except Id and the two
      // link columns is matched, without case, to a CampoAttribute field of TipoOggettoExtra. An
      // unmapped column is logged and skipped, and a NULL value leaves the field as it was. Values
      // are assigned raw, so the field type must accept the value type the provider returns. The
      // method always returns true.
      string CampoDestinazione = Relazione.GetCampoSorgente();
      string CampoSorgente = Relazione.GetCampoDestinazione();

      string NomeCampo = "";
      object Valore = null;

      for (int i = 0; i < DR.FieldCount; i++)
        {
        NomeCampo = DR.GetName(i).ToUpper();
        // Both link columns are excluded, so which local name holds which of them has no effect on
        // the result.
        if (NomeCampo == "ID" || NomeCampo == CampoDestinazione.ToUpper() || NomeCampo == CampoSorgente.ToUpper())
          {
          continue;
          }

        FieldInfo Attributo = null;
        if ((Attributo = GetAttributoDaCampo(Relazione.TipoOggettoExtra, NomeCampo)) == null)
          {
          string stringaDiErrori = "Nella relazione di nome '" + Relazione.NomeRelazione +
            "' per l'istanza di Id='" + Oggetto.Id.ToString() + "non è stato possibile copiare le proprietà extra:'" +
            NomeCampo + "'";
          Errori.Errore(Oggetto, 105, stringaDiErrori, eTipoMessaggi.Debug);
          continue;
          }

        Valore = DR.GetValue(i);
        if (!Convert.IsDBNull(Valore))
          {
          Attributo.SetValue(VoceExtra, Valore);
          }
        }

      return true;
      }

    private bool CaricaRelazione1_1(DBObject Oggetto, FieldInfo InfoAttributo, int Id)
      {
      // Puts into the field the object with the given Id. An object still being loaded further up
      // the call chain, with that Id and a type the field accepts, is used directly, so a cycle
      // such as Ordine to Cliente and back is not loaded again. Otherwise the instance already in
      // the field is reloaded in place, or a new instance of the field's declared type is created.
      // Id 0 leaves the field unchanged.
      DBObject Correlato = null;
      try
        {
        if (Id == 0) return true;

        Correlato = InCaricamento.Find(O => O.Id == Id && InfoAttributo.FieldType.IsInstanceOfType(O));
        if (Correlato != null)
          {
          InfoAttributo.SetValue(Oggetto, Correlato);
          return true;
          }

        Correlato = (DBObject)InfoAttributo.GetValue(Oggetto);
        if (Correlato == null)
          Correlato = (DBObject)Activator.CreateInstance(InfoAttributo.FieldType);

        Correlato.StringaDiConnessione = this.StringaDiConnessione;

        // Loading uses the instance's runtime type, so a subclass already held by the field is
        // loaded with all its levels.
        if (!Carica(Correlato, Id, Correlato.GetType()))
          {
          return false;
          }

        InfoAttributo.SetValue(Oggetto, Correlato);
        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 28, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private RelazioneAttribute GetRelazione(Type Tipo, string NomeRelazione)
      {
      // Finds a relation of Tipo by name, compared without case; a miss adds an error entry and
      // gives null.
      try
        {
        foreach (cInfoRelazione IR in DBObject_Utils.GetRelazioni(Tipo, eTipoRelazione.TR_All))
          {
          if (IR.Relazione.NomeRelazione.ToUpper() == NomeRelazione.ToUpper())
            {
            return IR.Relazione;
            }
          }

        Errori.AddErrore("Errore in GetRelazione(). \n Tipo:'" + Tipo.Name + "' Nome Relazione:'" + NomeRelazione +
          "'");
        return null;
        }
      catch (Exception ex)
        {
        Errori.Errore(30, ex.Message, eTipoMessaggi.Critici);
        return null;
        }
      }

    private bool LeggiRelazione(ref DB_AccessBase DB, RelazioneAttribute Relazione, DBObject Oggetto, ref bool Esteso)
      {
      // Builds and runs the query that reads a relation's rows into DB, leaving the reader open
      // for the caller, which owns and disposes DB. 1-N and N-M read from the destination type's
      // table, joined with a base table when the destination column lives there; 1-1 and N-1 read
      // from Oggetto's own type. Esteso reports whether the FROM clause is such a join.
      try
        {
        if (Relazione == null)
          {
          Errori.AddErrore("Errore in LeggiRelazione.\n Relazione == null");
          return false;
          }

        string TabellaFrom = GetNomeTabella(Oggetto.GetType());
        string CampoDaLeggere = TabellaFrom + ".*";

        if (Relazione.GetType() == typeof(Relazione1_1Attribute) ||
          Relazione.GetType() == typeof(RelazioneN_1Attribute))
          {
          TabellaFrom = GetNomeTabella(Oggetto.GetType(),
            ((Relazione1_1Attribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          CampoDaLeggere = GetNomeTabellaSelect(Oggetto.GetType(),
            ((Relazione1_1Attribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          }
        else if (Relazione.GetType() == typeof(Relazione1_NAttribute))
          {
          TabellaFrom = GetNomeTabella(((Relazione1_NAttribute)Relazione).TipoDestinazione,
            ((Relazione1_NAttribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          CampoDaLeggere = GetNomeTabellaSelect(((Relazione1_NAttribute)Relazione).TipoDestinazione,
            ((Relazione1_NAttribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          }
        else if (Relazione.GetType() == typeof(RelazioneN_MAttribute))
          {
          TabellaFrom = GetNomeTabella(((RelazioneN_MAttribute)Relazione).TipoDestinazione,
            ((RelazioneN_MAttribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          CampoDaLeggere = GetNomeTabellaSelect(((RelazioneN_MAttribute)Relazione).TipoDestinazione,
            ((RelazioneN_MAttribute)Relazione).ListaCollegamenti[0].CampoDestinazione);
          }

        if (TabellaFrom == null)
          {
          Errori.AddErrore("Errore in LeggiRelazione.\n TabellaFrom == null");
          return false;
          }

        if (DB == null)
          {
          Errori.AddErrore("Errore in LeggiRelazione.\n DB == null");
          return false;
          }

        Esteso = TabellaFrom.Contains(" ");
        if (Relazione.GetType() == typeof(RelazioneN_MAttribute))
          {
          string TabellaRelazione = ((RelazioneN_MAttribute)Relazione).Tabella_Relazione;
          string NomeCampoSorgente = ((RelazioneN_MAttribute)Relazione).GetCampoSorgente();
          string NomeCampoDestinazione = ((RelazioneN_MAttribute)Relazione).GetCampoDestinazione();

          // N-M example: bridge table ClientiProdotti, source column IdCliente, destination column
          // IdProdotto, destination table Prodotti and Oggetto.Id 7 give SELECT ClientiProdotti.*
          // FROM ClientiProdotti INNER JOIN Prodotti ON Prodotti.Id=ClientiProdotti.IdProdotto
          // WHERE ClientiProdotti.IdCliente=7, so only bridge rows whose destination row exists
          // are returned.
          DB.Comando.CommandText = "SELECT " + TabellaRelazione + ".* FROM " + TabellaRelazione + " INNER JOIN " +
            TabellaFrom + " ON " + TabellaFrom + ".Id=" + TabellaRelazione + "." + NomeCampoDestinazione + " WHERE " +
            TabellaRelazione + "." + NomeCampoSorgente + "=" + Oggetto.Id.ToString();
          }
        else
          {
          DB.Comando.CommandType = CommandType.Text;
          DB.Comando.CommandText = "SELECT " + CampoDaLeggere + " FROM " + TabellaFrom;

          //La clausola where viene generata in ogni caso pur non essendoci nessuna clasola da valorizzare
          //Per stabilire se è la prima clausola e se non ce ne sono non aggiunge il where
          bool Primo = true;
          // Parameters left from an earlier use of DB are removed before the link conditions add
          // their own.
          DB.Comando.Parameters.Clear();
          string ValoreApice = "";
          object ValoreDaCercare = null;

          foreach (cCollegamento Collegamento in Relazione.ListaCollegamenti)
            {
            if (Primo)
              DB.Comando.CommandText += " WHERE ";
            else
              DB.Comando.CommandText += " AND ";

            Primo = false;
            // Each link adds destination column = @destination column, joined with AND; a link
            // with destination IdCliente adds WHERE IdCliente=@IdCliente, and the value is bound
            // at the end of the iteration.
            ValoreApice = "@" + Collegamento.CampoDestinazione;
            DB.Comando.CommandText += Collegamento.CampoDestinazione + "=" + ValoreApice;

            FieldInfo[] AttributiDaCercare = DBObject.GetAttributi(Oggetto.GetType());

            // The value to match comes from the link's source: a literal for TD_Valore, the
            // Oggetto field with that name for TD_Attributo, or the field mapped to that column
            // for TD_Campo.
            switch (Collegamento.TipoDatoSorgente)
              {
              case eTipoDato.TD_Valore:
                ValoreDaCercare = Collegamento.CampoSorgente;
                break;

              case eTipoDato.TD_Attributo:
                foreach (FieldInfo Attributo in AttributiDaCercare)
                  {
                  if (Attributo.Name.ToUpper() == ((string)Collegamento.CampoSorgente).ToUpper())
                    {
                    ValoreDaCercare = Attributo.GetValue(Oggetto);
                    break;
                    }
                  }
                break;

              case eTipoDato.TD_Campo:
                ValoreDaCercare = DBObject_Utils.GetValoreAttributoDaCampo(Oggetto, AttributiDaCercare,
                  (string)Collegamento.CampoSorgente);

                // If no field maps the column, the value is read from Oggetto's own table row by
                // Id; any failure there leaves the value null.
                if (ValoreDaCercare == null)
                  {
                  DB_AccessBase A = null;
                  try
                    {
                    A = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
                    A.Comando.CommandText = "SELECT " + Collegamento.CampoSorgente?.ToString() + " FROM " +
                      GetNomeTabella(Oggetto.GetType()) + " WHERE ";
                    A.AddFilterWhere(GetCampoEstesoDaAttributo(Oggetto.GetType(), "_Id"), "=", Oggetto.Id);
                    if (A.EseguiComando() && A.HasRows && A.Risultati.Read())
                      {
                      ValoreDaCercare = A.Risultati[0];
                      }
                    }
                  catch (Exception)
                    {
                    }
                  finally
                    {
                    if (A != null)
                      {
                      A.Dispose();
                      }
                    }
                  }
                break;
              }

            // A missing value stops the relation with a critical error; the message points at
            // inherited private fields as a likely source.
            if (ValoreDaCercare == null)
              {
              string stringaDiErrori = "Errore nella relazione '" + Relazione.NomeRelazione + "' per la classe '" +
                Oggetto.GetType().Name + "'";
              stringaDiErrori = stringaDiErrori + "\rIl Campo/Attributo '" +
                Collegamento.CampoSorgente?.ToString() + "' non trovato";
              stringaDiErrori += "\rSe è associato ad un attributo ereditato, rendere il campo 'protected' o 'public'";
              Errori.Errore(Oggetto, 106, stringaDiErrori, eTipoMessaggi.Critici);
              return false;
              }
            // The parameter type is taken from the value itself.
            DB.AddParametro(ValoreApice, ValoreDaCercare.GetType(), ValoreDaCercare);
            }
          }

        return DB.EseguiComando();
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 31, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool CancellazioneRelazione1_1(Relazione1_1Attribute Relazione, FieldInfo InfoAttributo,
      DBObject Oggetto)
      {
      // Deletes the related object held in the field through Cancellazione from its runtime type,
      // which also handles its own relations and its PreCancellazione and PostCancellazione; no
      // constraint check is made for it. An empty field counts as done.
      try
        {
        object InfoAttributoVal = InfoAttributo.GetValue(Oggetto);
        if (InfoAttributoVal == null)
          return true;

        DBObject Ogg = (DBObject)InfoAttributoVal;
        if (!Cancellazione(Ogg, Ogg.GetType()))
          {
          return false;
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 32, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool CancellazioneRelazione1_N(Relazione1_NAttribute Relazione, FieldInfo InfoAttributo,
      DBObject Oggetto)
      {
      // Deletes each child held in the container through its own Cancellazione(true). Only
      // children present in memory are touched, and the first failure stops with the earlier
      // children already deleted. The container must implement IList or IDictionary.
      try
        {
        if (InfoAttributo.FieldType.GetInterface("IList") != null)
          {
          IList Lista = (IList)InfoAttributo.GetValue(Oggetto);
          if (Lista != null)
            {
            for (int i = 0; i < Lista.Count; i++)
              {
              if (!((DBObject)Lista[i]).Cancellazione(true))
                {
                return false;
                }
              }
            }
          }
        else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
          {
          IDictionary Dizionario = (IDictionary)InfoAttributo.GetValue(Oggetto);
          if (Dizionario != null)
            {
            foreach (object Elemento in Dizionario.Values)
              {
              if (!((DBObject)Elemento).Cancellazione(true))
                {
                return false;
                }
              }
            }
          }
        else
          {
          string stringaDiErrori = "La relazione 1-N '" + Relazione.NomeRelazione + "' deve essere definita su un " +
            "oggetto derivato da 'IList' o 'IDictionary' e non su '" + InfoAttributo.FieldType.ToString() + "'";
          Errori.Errore(Oggetto, 107, stringaDiErrori, eTipoMessaggi.Critici);
          return false;
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 33, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool CancellazioneRelazione1_N(Relazione1_NAttribute Relazione, DBObject Oggetto)
      {
      DB_AccessBase DB = null;
      // Deletes children by SQL instead of through loaded objects: for each link, the destination
      // table's rows whose destination column equals Oggetto.Id. The children's relations and base
      // tables are not visited.
      try
        {
        string NomeTabella = GetNomeTabella(Relazione.TipoDestinazione);
        string NomeCampo = "";

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

        foreach (cCollegamento Coll in Relazione.ListaCollegamenti)
          {
          NomeCampo = Coll.CampoDestinazione;

          DB.Comando.CommandText = "DELETE FROM " + NomeTabella + " WHERE ";
          DB.AddFilterWhere(NomeCampo, "=", Oggetto.Id);
          if (!DB.EseguiComando()) return false;
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 33, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    private bool CancellazioneRelazioneN_M(RelazioneN_MAttribute Relazione, DBObject Oggetto)
      {
      DB_AccessBase DB = null;
      // Removes the bridge rows whose source column holds Oggetto.Id; the linked objects
      // themselves stay. SalvaRelazioneN_M calls it to clear the links before writing them again.
      try
        {
        if (!Relazione.InizializzataRelazione(StringaDiConnessione, Oggetto.GetType()))
          {
          return false;
          }

        string NomeTabella = Relazione.Tabella_Relazione;
        string NomeCampo = Relazione.GetCampoSorgente();

        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandText = "DELETE FROM " + NomeTabella + " WHERE ";
        DB.AddFilterWhere(NomeCampo, "=", Oggetto.Id);

        return DB.EseguiComando();
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 34, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    internal object SincronizzaOggettiRelazione(FieldInfo InfoSorgente, FieldInfo InfoDestinazione, DBObject Oggetto)
      {
      // Produces the value to copy from a parent field into a child field during a 1-N save. When
      // the parent's value is an int and the child field is a DBObject type, the object with that
      // Id is loaded and returned, or null when loading fails; otherwise the value is returned as
      // it is. Example: parent _Id 12 and a child field of type Cliente give the loaded Cliente
      // 12. A null parent value throws at GetType, which the caller's catch reports.
      Type TipoSorgente = InfoSorgente.GetValue(Oggetto).GetType();
      Type TipoDestinazione = InfoDestinazione.FieldType;

      object ValoreOggetto = InfoSorgente.GetValue(Oggetto);

      if (TipoSorgente != TipoDestinazione && TipoSorgente == typeof(int) &&
        TipoDestinazione.IsSubclassOf(typeof(DBObject)))
        {
        int IdDaCercare = (int)ValoreOggetto;
        DBObject DestinazioneCasted = (DBObject)Activator.CreateInstance(InfoDestinazione.FieldType);
        DestinazioneCasted.StringaDiConnessione = this.StringaDiConnessione;
        if (!Carica(DestinazioneCasted, IdDaCercare, DestinazioneCasted.GetType()))
          {
          return null;
          }

        ValoreOggetto = DestinazioneCasted;
        }

      return ValoreOggetto;
      }

    private bool SalvaRelazioneN_1(RelazioneN_1Attribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto,
      bool Aggiornare, bool ForceSave, bool VerificaEsistenza, bool SalvataggioCompleto)
      {
      DB_AccessBase DB = null;
      try
        {
        // N-1 targets are written only in a full save. A target is saved only when its table has
        // no row with its Id, so an existing target is never updated from here.
        if (! SalvataggioCompleto )
          {
          return true;
          }
        DBObject Ogg = (DBObject)InfoAttributo.GetValue(Oggetto);
        if (Ogg != null)
          {
          DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
          DB.Comando.CommandText = "SELECT Id FROM " + GetNomeTabella(Ogg.GetType()) + " WHERE ";
          DB.AddFilterWhere("Id", "=", Ogg.Id);

          if (DB.EseguiComando() && DB.HasRows && DB.Risultati.Read()) return true;

          if (DB != null)
            DB.Dispose();

          // The target is saved with the parent's connection string.
          Ogg.StringaDiConnessione = Oggetto.StringaDiConnessione;
          if (!Salva(Ogg, Ogg.GetType(), Aggiornare, ForceSave, VerificaEsistenza, SalvataggioCompleto))
            return false;
          }

        return true;
        }
      catch (Exception ex)
        {
        this.Errori.Errore(1396, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    private bool SalvaRelazione1_N(Relazione1_NAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto,
      bool Aggiornare, bool ForceSave, bool VerificaEsistenza, bool SalvataggioCompleto)
      {
      try
        {
        // Each link pairs a parent field, found by the link's source kind and name, with the child
        // field mapped to the destination column; the two arrays keep that pairing by link index.
        FieldInfo[] FieldInfo_Origine = new FieldInfo[Relazione.ListaCollegamenti.Count];
        FieldInfo[] FieldInfo_Destinazione = new FieldInfo[Relazione.ListaCollegamenti.Count];
        object V = null;

        for (int i = 0; i < Relazione.ListaCollegamenti.Count; i++)
          {
          FieldInfo_Origine[i] = GetAttributo(Oggetto.GetType(), Relazione.ListaCollegamenti[i].TipoDatoSorgente,
            (string)Relazione.ListaCollegamenti[i].CampoSorgente);
          FieldInfo_Destinazione[i] = GetAttributo(Relazione.TipoDestinazione, eTipoDato.TD_Campo,
            Relazione.ListaCollegamenti[i].CampoDestinazione);
          }

        // For containers implementing IDBObject_Generici, the container's PreSalvataggio runs
        // before any item is saved. Its Modificato flag is cleared only after all items were
        // saved. A null container is saved as empty.
        if (InfoAttributo.FieldType.GetInterfaces().Contains(typeof(IDBObject_Generici)))
          {
          IDBObject_Generici Generici = (IDBObject_Generici)Activator.CreateInstance(InfoAttributo.FieldType);
          ((IDBObject_Generici)InfoAttributo.GetValue(Oggetto))?.PreSalvataggio();
          }

        // Every child first gets the synced link values and is then saved with the same flags as
        // the parent. Example: a link from the parent's _Id, holding 12, to the children's
        // IdCliente column sets 12, or the loaded object 12 for an object-typed field, on each
        // child before its own save. The first failing child stops the rest.
        if (InfoAttributo.FieldType.GetInterface("IList") != null)
          {
          IList RelazioneMolteValori = (IList)InfoAttributo.GetValue(Oggetto);
          if (RelazioneMolteValori != null)
            {
            for (int Counter = 0; Counter < RelazioneMolteValori.Count; Counter++)
              {
              for (int i = 0; i < Relazione.ListaCollegamenti.Count; i++)
                {
                // The value is recomputed for every child, so an object-typed destination loads
                // the referenced object once per child.
                if ((V = SincronizzaOggettiRelazione(FieldInfo_Origine[i], FieldInfo_Destinazione[i], Oggetto)) == null)
                  return false;

                FieldInfo_Destinazione[i].SetValue(RelazioneMolteValori[Counter], V);
                }

              DBObject ValoreCasted = (DBObject)RelazioneMolteValori[Counter];
              ValoreCasted.StringaDiConnessione = Oggetto.StringaDiConnessione;

              if (!Salva(ValoreCasted, ValoreCasted.GetType(), Aggiornare, ForceSave, VerificaEsistenza,
                SalvataggioCompleto))
                return false;
              }
            }
          }
        else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
          {
          IDictionary RelazioneMolteValori = (IDictionary)InfoAttributo.GetValue(Oggetto);
          if (RelazioneMolteValori != null)
            {
            foreach (DBObject ValoreAttributo in RelazioneMolteValori.Values)
              {
              for (int i = 0; i < Relazione.ListaCollegamenti.Count; i++)
                {
                if ((V = SincronizzaOggettiRelazione(FieldInfo_Origine[i], FieldInfo_Destinazione[i], Oggetto)) == null)
                  return false;

                FieldInfo_Destinazione[i].SetValue(ValoreAttributo, V);
                }

              ValoreAttributo.StringaDiConnessione = Oggetto.StringaDiConnessione;
              if (!Salva(ValoreAttributo, ValoreAttributo.GetType(), Aggiornare, ForceSave, VerificaEsistenza,
                SalvataggioCompleto))
                return false;
              }
            }
          }
        else
          {
          string stringaDiErrori = "Come contenitore di una relazione 1-N deve essere usato una classe che" +
            " implementi 'IList' o 'IDictionary'";
          Errori.Errore(Oggetto, 109, stringaDiErrori, eTipoMessaggi.Critici);
          return false;
          }

        if (InfoAttributo.FieldType.GetInterfaces().Contains(typeof(IDBObject_Generici)) && InfoAttributo.GetValue(Oggetto) != null)
          {
          IDBObject_Generici Generici = (IDBObject_Generici)InfoAttributo.GetValue(Oggetto);
          if (Generici.GetType().GetInterface("IList") != null)
            {
            foreach (DBObject Ogg in (IList)Generici)
              {
              Ogg.StringaDiConnessione = Oggetto.StringaDiConnessione;
              }
            }
          else if (Generici.GetType().GetInterface("IDictionary") != null)
            {
            foreach (DBObject Ogg in ((IDictionary)Generici).Values)
              {
              Ogg.StringaDiConnessione = Oggetto.StringaDiConnessione;
              }
            }

          Generici.Modificato = false;
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 35, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      }

    private bool SalvaRelazioneN_M(RelazioneN_MAttribute Relazione, FieldInfo InfoAttributo, DBObject Oggetto)
      {
      DB_AccessBase DB = null;
      try
        {
        // Rewrites the bridge rows of Oggetto: initializes the relation, deletes every bridge row
        // with Oggetto as source, then inserts one row per linked object. Linked objects are not
        // saved here and must already carry their Ids. Bridge Ids start at GetNewId and grow by
        // one per row; with highest bridge Id 9 and three linked objects the rows get 10, 11 and
        // 12.
        if (!Relazione.InizializzataRelazione(Oggetto.StringaDiConnessione, Oggetto.GetType()))
          {
          return false;
          }
        
        // Deleting before inserting makes the saved links exactly the current content of the
        // container.
        if (!CancellazioneRelazioneN_M(Relazione, Oggetto))
          {
          return false;
          }

        string NomeTabella = Relazione.Tabella_Relazione;
        string NomeCampoSorgente = Relazione.GetCampoSorgente();
        string NomeCampoDestinazione = Relazione.GetCampoDestinazione();
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);

        int P = GetNewId(NomeTabella);
        if (P < 0)
          {
          return false;
          }

        if (InfoAttributo.FieldType.GetInterface("IList") != null)
          {
          IList RelazioneMolteValori = (IList)InfoAttributo.GetValue(Oggetto);

          if (RelazioneMolteValori != null)
            {
            foreach (DBObject DBO in RelazioneMolteValori)
              {
              string Campi = "INSERT INTO " + NomeTabella + " (";
              string ValStr = ") VALUES (";

              // The IList form writes only Id and the two link columns, all as parameters; Access
              // column names are quoted with backticks.
              switch (TipoDatabase)
                {
                case cTipoDatabase.eTipoDatabase.Access:
                  Campi += "`Id`";
                  Campi = Campi + ",`" + NomeCampoSorgente + "`";
                  Campi = Campi + ",`" + NomeCampoDestinazione + "`";
                  ValStr += "@Id";
                  ValStr += ", @OggettoId";
                  ValStr += ", @OggettoDaSalvareId";
                  break;

                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                  Campi += "Id";
                  Campi = Campi + "," + NomeCampoSorgente;
                  Campi = Campi + "," + NomeCampoDestinazione;

                  ValStr += "@Id";
                  ValStr += ", @OggettoId";
                  ValStr += ", @OggettoDaSalvareId";
                  break;
                }

              ValStr += ")";

              DB.Comando.Parameters.Clear();

              DB.AddParametro("Id", P.GetType(), P);
              DB.AddParametro("OggettoId", Oggetto.Id.GetType(), Oggetto.Id);
              
              DB.AddParametro("OggettoDaSalvareId", DBO.Id.GetType(), DBO.Id);

              DB.Comando.CommandText = Campi + ValStr;
              bool NoErrore = DB.EseguiComando();
              // The command is closed before the next row reuses the same DB object.
              DB.ChiudiComando();

              if (!NoErrore) return false;

              // The linked object's modified flag is cleared even though only the bridge row was
              // written.
              DBO._Modificato = false;
              P++;
              }
            }
          }
        else if (InfoAttributo.FieldType.GetInterface("IDictionary") != null)
          {
          IDictionary RelazioneMolteValori = (IDictionary)InfoAttributo.GetValue(Oggetto);

          if (RelazioneMolteValori != null)
            {
            foreach (DBObject Ogg in RelazioneMolteValori.Values)
              {
              string Campi = "INSERT INTO " + NomeTabella + " (";
              string ValStr = ") VALUES (";

              switch (TipoDatabase)
                {
                case cTipoDatabase.eTipoDatabase.Access:
                  Campi += "`Id`";
                  Campi = Campi + ",`" + NomeCampoSorgente + "`";
                  Campi = Campi + ",`" + NomeCampoDestinazione + "`";
                  // In the IDictionary form the three link values are written into the SQL text,
                  // while the extra fields of each object are added as parameters.
                  ValStr += P.ToString();
                  ValStr += "," + Oggetto.Id.ToString();
                  ValStr += "," + Ogg.Id.ToString();
                  break;

                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                  Campi += "Id";
                  Campi = Campi + "," + NomeCampoSorgente;
                  Campi = Campi + "," + NomeCampoDestinazione;

                  ValStr += P.ToString();
                  ValStr += "," + Oggetto.Id.ToString();
                  ValStr += "," + Ogg.Id.ToString();
                  break;
                }

              List<string> ColonneTabella = new List<string>();
              // The bridge table's columns decide which of the object's fields are written; the
              // column list is read again for every object.
              DBObject_Utils.LeggiCampiDaTabella(StringaDiConnessione, NomeTabella, ColonneTabella);

              DB.Comando.CommandType = CommandType.Text;
              DB.Comando.Parameters.Clear();

              FieldInfo[] Attributi = DBObject.GetAttributi(Ogg.GetType());
              int ParametriAggiunti = 0;

              foreach (FieldInfo CampoDaLeggere in Attributi)
                {
                object[] Values = CampoDaLeggere.GetCustomAttributes(false);
                if (Values.Length == 0)
                  continue;

                if (!DBObject.IsValidoAttributo(CampoDaLeggere, Ogg.GetType()))
                  {
                  continue;
                  }

                string NomeCampo = "";
                Type TipoCampo = null;
                object ValoreCampo = null;
                object AttributoTrovato = null;
                if ((AttributoTrovato = DBObject.ContieneTipo(Values, typeof(CampoAttribute))) != null)
                  {
                  NomeCampo = ((CampoAttribute)AttributoTrovato).NomeCampo;
                  TipoCampo = CampoDaLeggere.FieldType;
                  // The _Id field is skipped because the bridge row's Id comes from P.
                  if (!(CampoDaLeggere.Name.ToUpper() == "_ID"))
                    {
                    ValoreCampo = CampoDaLeggere.GetValue(Ogg);

                    string NomeParametro = "@" + NomeCampo;
                    // A field without a matching bridge column is logged and left out of the row.
                    if (!ColonneTabella.Contains(NomeCampo))
                      {
                      string stringaDiErrori = "Errore: nel database non è definito il campo: '" + NomeCampo + "'";
                      Errori.Errore(Oggetto, 109, stringaDiErrori, eTipoMessaggi.Debug);
                      continue;
                      }
                    else
                      {
                      if (!DB.AddParametro(NomeParametro, TipoCampo, ValoreCampo))
                        {
                        string stringaDiErrori = "Errore di tipo non riconosciuto5: '" + CampoDaLeggere.FieldType.Name +
                          "'";
                        Errori.Errore(Oggetto, 109, stringaDiErrori, eTipoMessaggi.Critici);
                        return false;
                        }

                      ParametriAggiunti++;

                      Campi += ",";
                      ValStr += ",";

                      switch (TipoDatabase)
                        {
                        case cTipoDatabase.eTipoDatabase.Access:
                          Campi = Campi + "`" + NomeCampo + "`";
                          break;

                        case cTipoDatabase.eTipoDatabase.SQLServer:
                        case cTipoDatabase.eTipoDatabase.SQLServer_File:
                        case cTipoDatabase.eTipoDatabase.SQLServerCE:
                          Campi += NomeCampo;
                          break;
                        }

                      ValStr += NomeParametro;
                      }
                    }
                  }
                }

              ValStr += ")";

              DB.Comando.CommandText = Campi + ValStr;

              bool NoErrore = DB.EseguiComando();
              DB.ChiudiComando();

              if (!NoErrore) return false;

              P++;
              }
            }
          }
        else
          {
          string stringaDiErrori = "Come contenitore di una relazione N_M deve essere usato una classe che" +
            " implementi 'IList' o 'IDictionary'";
          Errori.Errore(Oggetto, 110, stringaDiErrori, eTipoMessaggi.Critici);
          return false;
          }

        return true;
        }
      catch (Exception ex)
        {
        Errori.Errore(Oggetto, 36, ex.Message, eTipoMessaggi.Critici);
        return false;
        }
      finally
        {
        if (DB != null)
          DB.Dispose();
        }
      }

    /// <summary>
    /// Salva l'oggetto specificato nel database specificato rispettando le relazioni configurate
    /// Salva anche ricorsivamente gli oggetti del parente di cui è istanza l'oggetto passato
    /// </summary>
    /// <param name="Oggetto"></param>
    /// <param name="Tipo"></param>
    /// <param name="Aggiornare"></param>
    /// <param name="ForceSave"></param>
    /// <returns></returns>
    internal bool Salva(DBObject Oggetto, Type Tipo, bool Aggiornare, bool ForceSave, bool VerificaEsistenza, bool SalvataggioCompleto)
      {
      // Writes the part of Oggetto belonging to Tipo's table, after the parts of its base types.
      // Sequence: skip unless modified or forced, PreSalvataggio once at the runtime-type level,
      // base levels, 1-1 targets, this level's INSERT or UPDATE, then 1-N and N-M relations and,
      // in a full save, N-1 targets, and finally PostSalvataggio at the runtime-type level. Ok
      // decides in the finally whether the modified flag is cleared.
      bool Ok = false;

      if (Oggetto == null)
        {
        return true;
        }

      Ok = true;

      DB_AccessBase DB = null;
      try
        {
        // An unchanged object is skipped unless ForceSave; the check repeats at each base level
        // and applies to the related objects saved from here too.
        if (!Oggetto.Modificato && !ForceSave)
          {
          return true;
          }

        Type TipoDaSalvare = Tipo;

        //Pre e Post eventi di salvataggio da richiamare solo all'inizio e alla fine
        //Se Tipo==Oggetto.GetType() vuol dire che si sta salvando il tipo base, oltre al tipo derivato 
        if (TipoDaSalvare == Oggetto.GetType())
          {
          bool isSalvare = false;
          // PreSalvataggio can veto with false, which fails the save, or set its ref flag, which
          // ends the save at once with success and nothing written.
          if (!Oggetto.PreSalvataggio(ref isSalvare))
            {
            Errori.AddErrore("Errore in Salva(). \n Errore nella chiamata di PreSalvataggio");
            Ok = false;
            return false;
            }
          else
            {
            if (isSalvare) return true;
            }
          }

        Type TipoBaseDaSalvare = Tipo.BaseType;
        // Base levels are saved first; for a new object the first level assigns the Id, so the
        // derived levels see a non-zero Id.
        if (TipoBaseDaSalvare != null && TipoBaseDaSalvare != typeof(DBObject))
          {
          if (!Salva(Oggetto, TipoBaseDaSalvare, Aggiornare, ForceSave, VerificaEsistenza, SalvataggioCompleto))
            {
            Ok = false;
            return false;
            }
          }

        string NomeTabella = GetNomeTabella(TipoDaSalvare);

        List<FieldInfo> ListaFieldInfo = new List<FieldInfo>();

        foreach (FieldInfo InfoAttributo in DBObject.GetAttributi(TipoDaSalvare))
          {
          object[] Attributi = InfoAttributo.GetCustomAttributes(false);

          // Fields without attributes, or not valid for this level, are neither written nor
          // followed.
          if (Attributi.Length == 0 || !DBObject.IsValidoAttributo(InfoAttributo, TipoDaSalvare))
            continue;

          ListaFieldInfo.Add(InfoAttributo);

          // 1-1 targets are saved before this row, so their Ids are current when the foreign
          // column is written below.
          if (DBObject.ContieneTipo(Attributi, typeof(Relazione1_1Attribute)) != null)
            {
            DBObject ValoreCasted = (DBObject)InfoAttributo.GetValue(Oggetto);
            if (ValoreCasted != null)
              {
              if (!Salva(ValoreCasted, ValoreCasted.GetType(), Aggiornare, ForceSave, VerificaEsistenza, 
                SalvataggioCompleto))
                {
                Ok = false;
                return false;
                }
              }
            }
          }

        List<string> Campi = new List<string>();
        // The table's actual columns are read so that every mapped field can be checked against
        // them.
        if (!DBObject_Utils.LeggiCampiDaTabella(StringaDiConnessione, GetNomeTabella(TipoDaSalvare), Campi))
          {
          Ok = false;
          return false;
          }

        bool Inserimento = false;
        DB = new DB_AccessBase(StringaDiConnessione, TipoMessaggi, this.Connessione, this.Transazione);
        DB.Comando.CommandType = CommandType.Text;

        // Example for a new Cliente deriving from Persona: at the Persona level Id is 0, GetNewId
        // returns, say, 8 and Persone gets an INSERT; back at the Cliente level Id is 8, so with
        // VerificaEsistenza the Clienti row is looked up, found missing and inserted, and without
        // it the row is inserted directly.
        if (Oggetto.Id == 0)
          {
          Inserimento = true;

          int P = GetNewId(TipoDaSalvare);
          if (P < 0)
            {
            Ok = false;
            return false;
            }

          Oggetto.Id = P;
          }
        else
          {
          // With VerificaEsistenza an existing row turns the write into an UPDATE; without it a
          // non-zero Id is always inserted.
          if (VerificaEsistenza)
            {
            DB.Comando.CommandText = "SELECT * FROM " + NomeTabella + " WHERE ";
            DB.AddFilterWhere(GetCampoEstesoDaAttributo(TipoDaSalvare, "_Id"), "=", Oggetto.Id);

            try
              {
              if (!DB.EseguiComando())
                {
                Ok = false;
                return false;
                }
              }
            catch (Exception ex)
              {
              Errori.Errore(Oggetto, 37, ex.Message, eTipoMessaggi.Critici);
              Ok = false;
              return false;
              }

            if (!DB.HasRows || !DB.Risultati.Read()) Inserimento = true;
            }
          else
            {
            Inserimento = true;
            }
          // ChiudiComando is called before the same DB object is reused for the write.
          DB.ChiudiComando();
          }

        bool Primo = true;

        DB.Comando.Parameters.Clear();
        string ComandoInsert = "";
        string ValoriInsert = "";
        string ComandoUpdate = "";

        if (Inserimento)
          {
          ComandoInsert = "INSERT INTO " + NomeTabella + " (";
          ValoriInsert = ") VALUES (";
          }
        else
          {
          // When the row exists and Aggiornare is false, nothing is written at this level, the
          // relations below are not saved, and the modified flag is still cleared.
          if (!Aggiornare) return true;
          if (this.TipoDatabase == cTipoDatabase.eTipoDatabase.Nessuno)
            {
            Ok = false;
            return false;
            }

          if (TipoDatabase == cTipoDatabase.eTipoDatabase.Access)
            {
            ComandoUpdate = "UPDATE `" + NomeTabella + "` SET ";
            }
          else
            {
            ComandoUpdate = "UPDATE " + NomeTabella + " SET ";
            }
          }

        int ParametriAggiunti = 0;

        foreach (FieldInfo Campo in ListaFieldInfo)
          {
          object[] Attributi = Campo.GetCustomAttributes(false);

          string NomeCampo = "";
          Type TipoCampo = null;
          object ValoreCampo = null;
          object AttributoTrovato = null;

          // Relation fields are written as the related object's Id, in an int column named by the
          // first link's source, and as 0 when the field is empty.
          if ((AttributoTrovato = DBObject.ContieneTipo(Attributi, typeof(Relazione1_1Attribute))) != null ||
            (AttributoTrovato = DBObject.ContieneTipo(Attributi, typeof(RelazioneN_1Attribute))) != null)
            {
            if (AttributoTrovato.GetType() == typeof(Relazione1_1Attribute))
              NomeCampo = (string)((Relazione1_1Attribute)AttributoTrovato).ListaCollegamenti[0].CampoSorgente;
            else
              NomeCampo = (string)((RelazioneN_1Attribute)AttributoTrovato).ListaCollegamenti[0].CampoSorgente;

            TipoCampo = typeof(int);

            if (Campo.GetValue(Oggetto) == null)
              {
              ValoreCampo = 0;
              }
            else
              {
              ValoreCampo = ((DBObject)Campo.GetValue(Oggetto)).Id;
              }
            }
          else if ((AttributoTrovato = DBObject.ContieneTipo(Attributi, typeof(CampoAttribute))) != null)
            {
            NomeCampo = ((CampoAttribute)AttributoTrovato).NomeCampo;
            TipoCampo = Campo.FieldType;
            if (Campo.Name.ToUpper() == "ID")
              {
              //Strano errore. Il campo è valorizzato ma non viene caricato in oggetto.
              //Per ora viene salvato basandosi su Oggetto.Id che è ok
              ValoreCampo = Oggetto.Id;
              Campo.SetValue(Oggetto, Oggetto.Id);
              }
            else
              {
              ValoreCampo = Campo.GetValue(Oggetto);
              }
            }
          else
            {
            continue;
            }

          string NomeParametro = "@" + NomeCampo;
          // A mapped column missing from the table fails the save with an error naming the table.
          if (!Campi.Contains(NomeCampo))
            {
            string stringaDiErrori = "Errore: nella tabella '" + GetNomeTabella(TipoDaSalvare);
            stringaDiErrori = stringaDiErrori + "' non è definito il campo: '" + NomeCampo + "'";
            Errori.Errore(Oggetto, 111, stringaDiErrori, eTipoMessaggi.Debug);
            Ok = false;
            return false;
            }
          else
            {
            if (!Inserimento)
              {
              //Condizione fatta per evitare errore nella modifica del campo Id che è la chiave primaria
              if (NomeCampo.ToUpper() == GetCampoDaAttributo(TipoDaSalvare, "_Id").ToUpper()) continue;
              }

            // AddParametro decides from TipoCampo whether the value can be bound; a refusal fails
            // the save.
            if (!DB.AddParametro(NomeParametro, TipoCampo, ValoreCampo))
              {
              string stringaDiErrori = "Errore di tipo non riconosciuto5: '" + Campo.FieldType.Name + "'";
              Errori.Errore(Oggetto, 112, stringaDiErrori, eTipoMessaggi.Critici);
              Ok = false;
              return false;
              }

            ParametriAggiunti++;

            // Example for Access: fields Id and Nome give INSERT INTO Persone (`Id`,`Nome`) VALUES
            // (@Id,@Nome), and an update gives UPDATE `Persone` SET `Nome`=@Nome followed by the
            // Id filter.
            if (Inserimento)
              {
              if (!Primo)
                {
                ComandoInsert += ",";
                ValoriInsert += ",";
                }

              switch (TipoDatabase)
                {
                case cTipoDatabase.eTipoDatabase.Access:
                  ComandoInsert = ComandoInsert + "`" + NomeCampo + "`";
                  break;

                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                  ComandoInsert += NomeCampo;
                  break;

                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                  ComandoInsert += NomeCampo;
                  break;
                }

              ValoriInsert += NomeParametro;
              }
            else
              {
              if (!Primo) ComandoUpdate += ",";

              if (TipoDatabase == cTipoDatabase.eTipoDatabase.Access)
                {
                ComandoUpdate = ComandoUpdate + "`" + NomeCampo + "`" + "=" + NomeParametro;
                }
              else
                {
                ComandoUpdate = ComandoUpdate + NomeCampo + "=" + NomeParametro;
                }
              }
            Primo = false;
            }
          }
        if (Inserimento)
          {
          ValoriInsert += ")";
          ComandoInsert += ValoriInsert;

          DB.Comando.CommandText = ComandoInsert;
          }
        else
          {
          // The updated row is selected by the table-qualified _Id column.
          DB.Comando.CommandText = ComandoUpdate + " WHERE ";
          DB.AddFilterWhere(GetCampoEstesoDaAttributo(TipoDaSalvare, "_Id"), "=", Oggetto.Id);
          }

        // With no column to write, as for an update of a table holding only its key, no command
        // runs.
        if (ParametriAggiunti > 0)
          {
          try
            {
            if (!DB.EseguiComando()) 
              {
              Ok = false;
              return false;
              }
            }
          catch (Exception ex)
            {
            // A conflict recognized by ConflittoException becomes ConflittoEqualIDException; the
            // outer catch rethrows it, so it is the only failure that reaches the caller as an
            // exception.
            if (DBObject_Utils.ConflittoException(ex))
              {
              Ok = false;
              throw new ConflittoEqualIDException();
              }

            Errori.Errore(Oggetto, 38, ex.Message, eTipoMessaggi.Critici);
            Ok = false;
            return false;
            }
          }
        DB.ChiudiComando();

        // The relations that need this object's Id run only after its row was written: 1-N and N-M
        // always, N-1 only in a full save.
        foreach (FieldInfo InfoAttributo in ListaFieldInfo)
          {
          object[] Attributi = InfoAttributo.GetCustomAttributes(false);
          object T = null;

          if ((T = DBObject.ContieneTipo(Attributi, typeof(Relazione1_NAttribute))) != null)
            {
            if (!SalvaRelazione1_N((Relazione1_NAttribute)T, InfoAttributo, Oggetto, Aggiornare, ForceSave, 
              VerificaEsistenza, SalvataggioCompleto))
              {
              Ok = false;
              return false;
              }
            }
          if ((T = DBObject.ContieneTipo(Attributi, typeof(RelazioneN_MAttribute))) != null)
            {
            if (!SalvaRelazioneN_M((RelazioneN_MAttribute)T, InfoAttributo, Oggetto))
              {
              Ok = false;
              return false;
              }
            }
          if (SalvataggioCompleto)
            {
            if ((T = DBObject.ContieneTipo(Attributi, typeof(RelazioneN_1Attribute))) != null)
              {
              if (!SalvaRelazioneN_1((RelazioneN_1Attribute)T, InfoAttributo, Oggetto, Aggiornare, ForceSave, VerificaEsistenza,
                SalvataggioCompleto))
                {
                Ok = false;
                return false;
                }
              }
            }
          }

        //Pre e Post eventi di salvataggio da richiamare solo all'inizio e alla fine
        //Se Tipo==Oggetto.GetType() vuol dire che si sta salvando il tipo base, oltre al tipo derivato 
        if (TipoDaSalvare == Oggetto.GetType())
          {
          // PostSalvataggio's result is returned, but the modified flag is cleared either way,
          // since Ok is still true here.
          return Oggetto.PostSalvataggio();
          }

        return true;
        }
      catch (Exception ex)
        {
        if (ex.GetType() == typeof(ConflittoEqualIDException))
          {
          throw;
          }

        Errori.Errore(Oggetto, 119, ex.ToString(), eTipoMessaggi.Critici);
        Ok = false;
        return false;
        }
      finally
        {
        // The flag is cleared at every successful level, including the base-level calls of the
        // recursion.
        if (Ok) Oggetto._Modificato = false;
        if (DB != null)
          DB.Dispose();
        }
      }
    }
  }
