/*
 * Tests the layer that maps classes to database tables, using an Archivio fixture that each test
 * opens in a using block. The areas covered are schema creation, saving and loading at each
 * inheritance level, change tracking, filtered table reads, field-level reads and updates,
 * clearing, ids and names, the DB_AccessBase command builder and message levels. Ids start at 1 in
 * every test, so each one works on an empty store. Checks read the tables back through A.Leggi, so
 * they compare what the layer wrote with the rows actually stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlleMex.ObjectDBAccess;
using Xunit;

public class OggettiTest
{
    [Fact]
    public void IlDatabaseSiCreaESiAggiornaDalleClassi()
    {
        using (var A = new Archivio())
        {
            // The fixture's schema already matches the classes, and the string column Marca comes
            // out as nvarchar(255).
            Assert.True(DBObject_Utils.IsAggiornatoDatabase(A.Connessione, ""));
            Assert.Equal(new object[] { "nvarchar(255)" }, A.Leggi("SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Articoli' AND COLUMN_NAME='Marca'"));
            // Dropping two columns puts the table out of step with Articolo, so the check below
            // must now report false.
            A.Leggi("ALTER TABLE Articoli DROP COLUMN Quantita");
            A.Leggi("ALTER TABLE Articoli DROP COLUMN Classe");
            Assert.False(DBObject_Utils.IsAggiornatoDatabase(A.Connessione, ""));
            // A save that cannot write every field leaves the object to be saved.
            var Art = new Articolo { Descrizione = "Vite" };
            Assert.False(Art.Salva());
            Assert.True(Art.Modificato);
            // CreaAggiornaDatabase adds the dropped columns back, and the schema again counts as
            // current.
            Assert.True(DBObject_Utils.CreaAggiornaDatabase(A.Connessione, ""));
            Assert.True(DBObject_Utils.IsAggiornatoDatabase(A.Connessione, ""));
            Assert.Contains("Quantita", A.Leggi("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Articoli'"));
            Assert.Contains("Classe", A.Leggi("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Articoli'"));
        }
    }

    [Fact]
    public void SalvaECaricaOgniLivello()
    {
        using (var A = new Archivio())
        {
            var Primo = new Articolo { Descrizione = "Vite", Prezzo = 0.5, Quantita = 10, Attivo = true };
            var Speciale = new ArticoloSpeciale { Descrizione = "Bullone", Prezzo = 1.25, Nota = "zincato" };
            // Articolo and ArticoloSpeciale draw from one id sequence: the derived object gets Id
            // 2 after the base one took 1, and its own table row carries that same Id.
            Assert.True(Primo.Salva());
            Assert.True(Speciale.Salva());
            Assert.Equal(new[] { 1, 2 }, new[] { Primo.Id, Speciale.Id });
            Assert.Equal(new object[] { 2 }, A.Leggi("SELECT Id FROM ArticoliSpeciali"));

            var Letto = new ArticoloSpeciale();
            // Loading the derived object fills the base fields and Nota from its own table. The
            // load does not count as a change, so Modificato stays false.
            Assert.True(Letto.Carica(2));
            Assert.Equal(("Bullone", 1.25, "zincato", new DateTime(2024, 5, 1)), (Letto.Descrizione, Letto.Prezzo, Letto.Nota, Letto.Data));
            Assert.False(Letto.Modificato);
        }
    }

    [Fact]
    public void SalvaAggiornaSoloGliOggettiModificatiSalvoSeForzato()
    {
        using (var A = new Archivio())
        {
            var Art = new Articolo { Descrizione = "Vite", Quantita = 1 };
            Assert.True(Art.Salva());
            // Assigning Quantita directly does not flag the object, so this Salva succeeds without
            // writing: the row keeps 1 and the Salvataggi counter stays at 1.
            Art.Quantita = 2;
            Assert.True(Art.Salva());
            Assert.Equal(new object[] { 1 }, A.Leggi("SELECT Quantita FROM Articoli"));
            Assert.Equal(1, Art.Salvataggi);

            // Modified(sender, field) flags the change explicitly, and the next Salva writes the
            // current value 2.
            Art.Modified(Art, "Quantita");
            Assert.True(Art.Salva());
            Assert.Equal(new object[] { 2 }, A.Leggi("SELECT Quantita FROM Articoli"));
            Art.Quantita = 3;
            // Salva(true) writes even though the assignment of 3 was never flagged.
            Assert.True(Art.Salva(true));
            Assert.Equal(new object[] { 3 }, A.Leggi("SELECT Quantita FROM Articoli"));

            var Completo = new ArticoloSpeciale { Descrizione = "Dado", Nota = "inox" };
            // SalvaColpletamente also writes the derived table. Its Id is 2 because the Articolo
            // saved above took 1.
            Assert.True(Completo.SalvaColpletamente());
            Assert.Equal(new object[] { "inox" }, A.Leggi("SELECT Nota FROM ArticoliSpeciali WHERE Id=2"));
        }
    }

    [Fact]
    public void SalvaRifiutatoConArchivioInSolaLettura()
    {
        using (var A = new Archivio())
        {
            // The read-only switch is an AppDomain data slot, not a fixture setting, so it is
            // reset in finally. Left set, it would stay on for every later test in the same
            // domain.
            AppDomain.CurrentDomain.SetData("AlleMex.DB_ReadOnly", true);
            try
            {
                Assert.False(new Articolo { Descrizione = "Vite" }.Salva());
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("AlleMex.DB_ReadOnly", false);
            }
            // The refused save leaves no row behind.
            Assert.Empty(A.Leggi("SELECT Id FROM Articoli"));
        }
    }

    [Fact]
    public void LeggiTabellaRiempieListeEDizionariConFiltriERichiami()
    {
        using (var A = new Archivio())
        {
            new Articolo { Descrizione = "Vite", Quantita = 5 }.Salva();
            new Articolo { Descrizione = "Dado", Quantita = 50 }.Salva();
            // The special article gets Id 3 and also has a row in Articoli.
            new ArticoloSpeciale { Descrizione = "Bullone", Quantita = 70 }.Salva();

            var Lista = new List<Articolo>();
            int DaLeggere = 0, Letti = 0;
            // The filter Quantita > 10 keeps 50 and 70 and drops 5, and a list of Articolo also
            // takes the derived row. The first callback receives the number of rows to read and
            // the second runs once per object with its success, so both end at 2.
            Assert.True(DBObject_Utils.LeggiTabella(A.Connessione, typeof(Articolo), Lista, new[] { new cFilter("Quantita", ">", 10) },
                n => DaLeggere = n, ok => Letti += ok ? 1 : 0));
            Assert.Equal(new[] { "Dado", "Bullone" }, Lista.Select(a => a.Descrizione));
            Assert.Equal((2, 2), (DaLeggere, Letti));

            var Dizionario = new Dictionary<int, ArticoloSpeciale>();
            // Read into a dictionary keyed by Id, only the ArticoloSpeciale row, Id 3, appears.
            Assert.True(DBObject_Utils.LeggiTabella(A.Connessione, typeof(ArticoloSpeciale), Dizionario));
            Assert.Equal("Bullone", Dizionario[3].Descrizione);
            // The only difference from the call above is that the dictionary already holds key 3,
            // and this time the read returns false.
            Assert.False(DBObject_Utils.LeggiTabella(A.Connessione, typeof(ArticoloSpeciale), Dizionario));

            var Derivati = new List<ArticoloSpeciale>();
            // Id 1 is a plain Articolo, so the derived type finds no row for it, yet the read
            // still succeeds with an empty list.
            Assert.True(DBObject_Utils.LeggiTabella(A.Connessione, typeof(ArticoloSpeciale), Derivati, new[] { new cFilter("Id", "=", 1) }));
            Assert.Empty(Derivati);
        }
    }

    [Fact]
    public void GetCampiEAggiornaCampiLeggonoEScrivonoICampi()
    {
        using (var A = new Archivio())
        {
            var Art = new Articolo { Descrizione = "Vite", Quantita = 5 };
            Art.Salva();
            object[] Valori;
            // Names and values pair by position: Quantita gets 8 and Descrizione the new text,
            // only on the row matched by the Id filter.
            Assert.True(DBObject_Utils.AggiornaCampi(A.Connessione, "Articoli", new[] { "Quantita", "Descrizione" }, new object[] { 8, "Vite M4" },
                new[] { new cFilter("Id", "=", Art.Id) }));
            // Values come back in the order the names are requested.
            Assert.True(DBObject_Utils.GetCampi(A.Connessione, "Articoli", Art.Id, new[] { "Descrizione", "Quantita" }, out Valori));
            Assert.Equal(new object[] { "Vite M4", 8 }, Valori);
            // This overload finds the row by one field's value instead of by Id.
            Assert.True(DBObject_Utils.GetCampi(A.Connessione, "Articoli", "Descrizione", "Vite M4", new[] { "Id" }, out Valori));
            Assert.Equal(Art.Id, Valori[0]);
            Assert.True(DBObject_Utils.GetCampi(A.Connessione, "Articoli", new[] { new cFilter("Quantita", ">=", 8) }, new[] { "Descrizione" }, out Valori));
            Assert.Equal("Vite M4", Valori[0]);

            // No row has Id 99, so the read fails.
            Assert.False(DBObject_Utils.GetCampi(A.Connessione, "Articoli", 99, new[] { "Descrizione" }, out Valori));
            // One field name against zero values is refused.
            Assert.False(DBObject_Utils.AggiornaCampi(A.Connessione, "Articoli", new[] { "Quantita" }, new object[0]));
        }
    }

    [Fact]
    public void ClearSvuotaIlTipoEIlDatabase()
    {
        using (var A = new Archivio())
        {
            new Articolo { Descrizione = "Vite" }.Salva();
            new ArticoloSpeciale { Descrizione = "Bullone" }.Salva();
            // Clearing the derived type empties its own table and removes its base row, leaving
            // only the plain Articolo with Id 1.
            Assert.True(DBObject_Utils.Clear(typeof(ArticoloSpeciale)));
            Assert.Equal(new object[] { 1 }, A.Leggi("SELECT Id FROM Articoli"));
            Assert.Empty(A.Leggi("SELECT Id FROM ArticoliSpeciali"));

            Assert.True(RelazioniTest.NuovoOrdine().Salva());
            // Clearing Ordine empties the address, line and link tables it owns, but the label and
            // promotion rows stay.
            Assert.True(DBObject_Utils.Clear(typeof(Ordine)));
            foreach (var Tabella in new[] { "Ordini", "Indirizzi", "RigheOrdine", "OrdiniEtichette", "OrdiniPromozioni" })
                Assert.Empty(A.Leggi("SELECT Id FROM " + Tabella));
            Assert.Single(A.Leggi("SELECT Id FROM Etichette"));
            Assert.Single(A.Leggi("SELECT Id FROM Promozioni"));

            // ClearDatabase empties every table of the connection.
            Assert.True(DBObject_Utils.ClearDatabase(A.Connessione));
            Assert.Empty(A.Leggi("SELECT Id FROM Articoli"));
            // RemoveTables returns false on the fixture's connection. Given a connection string
            // naming a new .sdf file, it succeeds and leaves that file on disk, which the test
            // then deletes.
            Assert.False(DBObject_Utils.RemoveTables(A.Connessione));
            string Nuovo = A.File.Replace(".sdf", "-nuovo.sdf");
            Assert.True(DBObject_Utils.RemoveTables("Data Source=" + Nuovo));
            Assert.True(System.IO.File.Exists(Nuovo));
            System.IO.File.Delete(Nuovo);
        }
    }

    [Fact]
    public void IdENomiVengonoDalleClassi()
    {
        using (var A = new Archivio())
        {
            // GetNewId gives 1 on the empty table and 3 after two saves.
            Assert.Equal(1, DBObject.GetNewId(A.Connessione, typeof(Articolo)));
            new Articolo().Salva();
            new Articolo().Salva();
            Assert.Equal(3, DBObject.GetNewId(A.Connessione, typeof(Articolo)));
            // GetDBClass(true) lists the derived class but not its base, and GetSubclassOf maps
            // the base to that derived class.
            Assert.Contains(typeof(ArticoloSpeciale), DBObject.GetDBClass(true));
            Assert.DoesNotContain(typeof(Articolo), DBObject.GetDBClass(true));
            Assert.Equal(typeof(ArticoloSpeciale), DBObject.GetSubclassOf(typeof(Articolo)));
            Assert.Equal("ArticoliSpeciali", DBObject_Utils.GetNomeTabella(typeof(ArticoloSpeciale)));
            // GetNomeClasse gives an empty string for the derived class.
            Assert.Equal(("Articolo", ""), (DBObject_Utils.GetNomeClasse(typeof(Articolo)), DBObject_Utils.GetNomeClasse(typeof(ArticoloSpeciale))));
        }
    }

    [Fact]
    public void DB_AccessBaseEsegueLeInterrogazioniDelChiamante()
    {
        using (var A = new Archivio())
        {
            new Articolo { Descrizione = "Vite", Data = new DateTime(2023, 3, 1) }.Salva();
            new Articolo { Descrizione = "Dado" }.Salva();
            using (var DB = new DB_AccessBase(A.Connessione))
            {
                // CommandText is built piecewise: AddValoreUpdate appends an assignment and
                // AddFilterWhere a condition. With the "YEAR" argument, the condition compares the
                // year of Data instead of the whole value.
                DB.Comando.CommandText = "UPDATE Articoli SET ";
                Assert.True(DB.AddValoreUpdate("Quantita", typeof(int), 7));
                DB.Comando.CommandText += " WHERE ";
                DB.AddFilterWhere("Data", "=", 2024, "YEAR");
                // The first article's Data was set to another year, so only the second one
                // receives Quantita 7, as the SELECT below confirms.
                Assert.True(DB.EseguiComando());
                // ChiudiComando closes the previous command before the same Comando takes new
                // text.
                DB.ChiudiComando();

                DB.Comando.CommandText = "SELECT Descrizione FROM Articoli WHERE ";
                DB.AddFilterWhere("Quantita", "=", 7);
                // HasRows and Risultati are read only after EseguiComando has run the SELECT, and
                // exactly one row matches.
                Assert.True(DB.EseguiComando() && DB.HasRows && DB.Risultati.Read());
                Assert.Equal("Dado", DB.Risultati["Descrizione"]);
                Assert.False(DB.Risultati.Read());
                DB.ChiudiComando();

                A.Leggi("CREATE TABLE Foto (Id int, Immagine image)");
                A.Leggi("INSERT INTO Foto (Id) VALUES (1)");
                DB.Comando.CommandText = "UPDATE Foto SET ";
                // A Bitmap bound to an image column is stored as bytes that decode back to an
                // image 2 pixels wide.
                Assert.True(DB.AddValoreUpdate("Immagine", typeof(System.Drawing.Bitmap), new System.Drawing.Bitmap(2, 2)));
                Assert.True(DB.EseguiComando());
                var Dati = Assert.IsType<byte[]>(Assert.Single(A.Leggi("SELECT Immagine FROM Foto")));
                Assert.Equal(2, System.Drawing.Image.FromStream(new System.IO.MemoryStream(Dati)).Width);

                // AddParametro refuses a decimal value.
                Assert.False(DB.AddParametro("Prezzo", typeof(decimal), 1m));
            }
        }
    }

    [Fact]
    public void GliErroriSiMostranoSoloAiLivelliDebugETutti()
    {
        using (var A = new Archivio(eTipoMessaggi.Debug))
        {
            // Finestre.Rispondi runs the action and returns the message texts shown meanwhile. At
            // the Debug level, a failed load reports the empty DataReader together with the Id.
            var Testi = Finestre.Rispondi(() => Assert.False(new Articolo().Carica(99)));
            Assert.Contains(Testi, t => t.Contains("DataReader vuoto per Id='99"));

            // At the Critici level the same failure shows no message.
            cSetup.TipoMessaggi = eTipoMessaggi.Critici;
            Assert.Empty(Finestre.Rispondi(() => Assert.False(new Articolo().Carica(99))));
        }
    }
}
