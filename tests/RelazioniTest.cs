/*
 * Checks that an order's related objects save, load, copy, track changes and delete together with
 * the order. These are a customer, a shipping address, a list of lines, a list of labels and a
 * keyed dictionary of promotions. NuovoOrdine builds the shared sample order and saves the objects
 * that exist on their own first, so the order only has to link them. The deletion tests cover two
 * cases: cascade into owned rows, and refusal while other saved objects still refer to the target,
 * including a chain that loops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlleMex.ObjectDBAccess;
using Xunit;

public class RelazioniTest
{
    /// <summary>
    /// Returns the order unsaved, while its customer, label and promotion are already saved.
    /// Callers then save or copy the order themselves.
    /// </summary>
    internal static Ordine NuovoOrdine()
    {
        var Etichetta = new Etichetta { Nome = "urgente" };
        var Promozione = new Promozione { Nome = "estate" };
        Assert.True(Etichetta.Salva() && Promozione.Salva());
        var O = new Ordine { Numero = 7, Cliente = new Cliente { Nome = "Rossi" }, Spedizione = new Indirizzo { Via = "Via Roma 1" } };
        Assert.True(O.Cliente.Salva());
        O.Righe.Add(new RigaOrdine { Descrizione = "viti" });
        O.Righe.Add(new RigaOrdine { Descrizione = "dadi" });
        O.Etichette.Add(Etichetta);
        var Applicata = new PromozioneApplicata { Sconto = 0.1 };
        // The applied promotion takes the saved promotion's fields, Id and Nome included, and adds
        // its own Sconto.
        Promozione.CopiaIn(Applicata);
        O.Promozioni.Add("estate", Applicata);
        return O;
    }

    [Fact]
    public void LeRelazioniSiSalvanoESiCaricanoConIlProprietario()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            // Saving again with force must also succeed on an order that already exists.
            Assert.True(O.Salva(true));

            var L = new Ordine();
            Assert.True(L.Carica(O.Id));
            Assert.Equal("Rossi", L.Cliente.Nome);
            Assert.Equal("Via Roma 1", L.Spedizione.Via);
            // The order row refers to its address through IdIndirizzo.
            Assert.Equal(new object[] { L.Spedizione.Id }, A.Leggi("SELECT IdIndirizzo FROM Ordini"));
            Assert.Equal(new[] { "viti", "dadi" }, L.Righe.Select(r => r.Descrizione));
            // Saving gives each line the order's Id in IdOrdine.
            Assert.All(L.Righe, r => Assert.Equal(O.Id, r.IdOrdine));
            Assert.Equal("urgente", Assert.Single(L.Etichette).Nome);
            // The dictionary entry loads back as PromozioneApplicata rather than plain Promozione,
            // so Sconto survives the round trip.
            var P = Assert.IsType<PromozioneApplicata>(L.Promozioni["estate"]);
            Assert.Equal(0.1, P.Sconto);

            // Cliente is a many-to-one relation of Ordine, not one-to-many, and TR_All accepts the
            // label relation whatever its kind.
            Assert.True(DBObject_Utils.IsInRelazione(typeof(Ordine), typeof(Cliente), eTipoRelazione.TR_N_1));
            Assert.True(DBObject_Utils.IsInRelazione(typeof(Ordine), typeof(Etichetta), eTipoRelazione.TR_All));
            Assert.False(DBObject_Utils.IsInRelazione(typeof(Ordine), typeof(Cliente), eTipoRelazione.TR_1_N));
        }
    }

    [Fact]
    public void CancellaEliminaLOggettoEIFigli()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            // Deleting the order removes its address, lines and link rows, while the customer and
            // label, saved on their own, remain.
            Assert.True(O.Cancella());
            foreach (var Tabella in new[] { "Ordini", "Indirizzi", "RigheOrdine", "OrdiniEtichette", "OrdiniPromozioni" })
                Assert.Empty(A.Leggi("SELECT Id FROM " + Tabella));
            Assert.Single(A.Leggi("SELECT Id FROM Clienti"));
            Assert.Single(A.Leggi("SELECT Id FROM Etichette"));
        }
    }

    [Fact]
    public void LaCancellazioneDiUnOggettoUsatoVieneRifiutataConLaCatena()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            var Cliente = O.Cliente;

            // The saved order still refers to the customer, so Cancella refuses and shows exactly
            // one message naming the referring object by type and Id.
            var Testi = Finestre.Rispondi(() => Assert.False(Cliente.Cancella()));
            Assert.Contains("Oggetto di tipo='Ordine' con Id='" + O.Id + "'", Assert.Single(Testi));
            Assert.Single(A.Leggi("SELECT Id FROM Clienti"));

            // VerificaCancellazione, IsCancellabile and the static Cancella all refuse for the
            // same reason, each wrapped in Rispondi to take its message.
            Finestre.Rispondi(() => Assert.False(Cliente.VerificaCancellazione()));
            Finestre.Rispondi(() => Assert.False(DBObject_Utils.IsCancellabile(typeof(Cliente), Cliente.Id)));
            Finestre.Rispondi(() => Assert.False(DBObject.Cancella(typeof(Cliente), Cliente.Id)));
            Assert.Single(A.Leggi("SELECT Id FROM Clienti"));

            // GetVincoli returns the objects that block deletion, here only the order.
            var Vincoli = DBObject_Utils.GetVincoli(A.Connessione, Cliente);
            Assert.Equal(O.Id, Assert.IsType<Ordine>(Assert.Single(Vincoli)).Id);
            Testi = Finestre.Rispondi(() => DBObject_Utils.DisplayVincoli(Cliente, Vincoli));
            Assert.Contains("Oggetto di tipo='Ordine' con Id='" + O.Id + "'", Assert.Single(Testi));

            // Cancellazione deletes the customer even though the order still refers to it.
            Assert.True(DBObject.Cancellazione(typeof(Cliente), Cliente.Id));
            Assert.Empty(A.Leggi("SELECT Id FROM Clienti"));

            // A chain that comes back on itself: the department refers to its head, its staff to it.
            var Capo = new Cliente { Nome = "Bianchi" };
            var Reparto = new Reparto { Responsabile = Capo };
            Reparto.Addetti.Add(new Addetto { Nome = "Verdi" });
            // Saving the department also saves its staff, with IdReparto set to the department's
            // Id.
            Assert.True(Capo.Salva() && Reparto.Salva());
            Assert.Equal(new object[] { Reparto.Id }, A.Leggi("SELECT IdReparto FROM Addetti"));
            var Letto = new Reparto();
            Assert.True(Letto.Carica(Reparto.Id));
            // After the load, each staff member's Reparto is the very instance that loaded it, not
            // a second copy.
            Assert.Same(Letto, Assert.Single(Letto.Addetti).Reparto);
            Vincoli = DBObject_Utils.GetVincoli(A.Connessione, Capo);
            // GetVincoli follows the chain from the department on to its staff, listing the
            // department first.
            Assert.Equal(new[] { "Reparto", "Addetto" }, Vincoli.Select(v => v.GetType().Name));
            Testi = Finestre.Rispondi(() => Assert.False(Capo.Cancella()));
            // The single message names the staff member at the end of the chain.
            Assert.Contains("Oggetto di tipo='Addetto'", Assert.Single(Testi));
        }
    }

    [Fact]
    public void CancellaPerTipoEIdEConRichiesta()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            // Deleting by type and Id also removes the order's lines.
            Assert.True(DBObject.Cancella(typeof(Ordine), O.Id));
            Assert.Empty(A.Leggi("SELECT Id FROM Ordini"));
            Assert.Empty(A.Leggi("SELECT Id FROM RigheOrdine"));

            // With TipoMessaggi set to Richiesta, Cancella asks before deleting. Answering No
            // keeps the label and still returns true, and answering Yes deletes it.
            var E = new Etichetta { Nome = "fragile", TipoMessaggi = eTipoMessaggi.Richiesta };
            Assert.True(E.Salva());
            Assert.Single(Finestre.Rispondi(() => Assert.True(E.Cancella()), System.Windows.Forms.DialogResult.No));
            Assert.Equal(2, A.Leggi("SELECT Id FROM Etichette").Count);
            Assert.Single(Finestre.Rispondi(() => Assert.True(E.Cancella()), System.Windows.Forms.DialogResult.Yes));
            Assert.Single(A.Leggi("SELECT Id FROM Etichette"));

            // An order that no longer loads, since its customer is gone, is still deleted.
            O = NuovoOrdine();
            // Cancellazione skips the reference check, which is how the customer can go while the
            // order still refers to it.
            Assert.True(O.Salva() && DBObject.Cancellazione(typeof(Cliente), O.Cliente.Id));
            Assert.True(DBObject.Cancella(typeof(Ordine), O.Id));
            Assert.Empty(A.Leggi("SELECT Id FROM Ordini"));
        }
    }

    [Fact]
    public void CopiaInFaUnaCopiaProfonda()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            O.Nota = "da non copiare";
            var Copia = new Ordine { Nota = "mia" };
            var ListaDellaCopia = Copia.Righe;
            Copia.Righe.Add(new RigaOrdine { Descrizione = "vecchia" });

            // CopiaIn refills the target's existing Righe list instead of replacing it. It gives
            // the target its own copies of lines, customer and promotion, keeps the target's Nota
            // and records the target in CopiatoIn.
            Assert.True(O.CopiaIn(Copia));
            Assert.Same(ListaDellaCopia, Copia.Righe);
            Assert.Equal(new[] { "viti", "dadi" }, Copia.Righe.Select(r => r.Descrizione));
            Assert.NotSame(O.Righe[0], Copia.Righe[0]);
            Assert.Equal("Rossi", Copia.Cliente.Nome);
            Assert.NotSame(O.Cliente, Copia.Cliente);
            Assert.Equal(0.1, ((PromozioneApplicata)Copia.Promozioni["estate"]).Sconto);
            Assert.NotSame(O.Promozioni["estate"], Copia.Promozioni["estate"]);
            Assert.Equal("mia", Copia.Nota);
            Assert.Same(Copia, O.CopiatoIn);

            var Altra = new Ordine();
            Assert.True(DBObject.Copia(O, Altra));
            Assert.Equal(7, Altra.Numero);
            // A null dictionary on the source is copied as null, not as an empty one.
            O.Promozioni = null;
            Assert.True(DBObject.Copia(O, Altra));
            Assert.Null(Altra.Promozioni);
        }
    }

    [Fact]
    public void LeModificheSiSeguonoAttraversoLeRelazioni()
    {
        using (var A = new Archivio())
        {
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            var L = new Ordine();
            Assert.True(L.Carica(O.Id));
            Assert.False(L.Modificato);

            // A change flagged on the address marks the owning order modified, and Salva clears
            // the flag.
            L.Spedizione.Modified();
            Assert.True(L.Modificato);
            Assert.True(L.Salva());
            Assert.False(L.Modificato);
            L.Righe[1].Modified();
            Assert.True(L.Modificato);
            // Reloading clears the flag as well.
            Assert.True(L.Carica(O.Id));
            Assert.False(L.Modificato);
            // A change on a linked label reaches the order too.
            L.Etichette[0].Modified();
            Assert.True(L.Modificato);

            var Campi = new List<string>();
            int Cambi = 0;
            // For each change, PropertyChanged fires before OnModifiedField, and assigning Id
            // raises both as well. OnChanged counts only one across the two changes.
            L.OnModifiedField += (s, Nome) => Campi.Add(Nome);
            L.PropertyChanged += (s, e) => Campi.Add("PropertyChanged " + e.PropertyName);
            L.OnChanged += (s, e) => Cambi++;
            L.Modified(L, "Numero");
            L.Id = 99;
            Assert.Equal(new[] { "PropertyChanged Numero", "Numero", "PropertyChanged Id", "Id" }, Campi);
            Assert.Equal(1, Cambi);
            // ClearEventModified removes the OnModifiedField handler but not PropertyChanged, so
            // Numero appears only as a PropertyChanged entry.
            L.ClearEventModified();
            L.Modified(L, "Numero");
            Assert.Equal(new[] { "PropertyChanged Id", "Id", "PropertyChanged Numero" }, Campi.Skip(2));
        }
    }

    [Fact]
    public void CaricaTypeExtraLeggeLaParteBaseELaRigaPonte()
    {
        using (var A = new Archivio())
        {
            // Saving another promotion first means the applied promotion's Id is not 1.
            Assert.True(new Promozione { Nome = "inverno" }.Salva());
            var O = NuovoOrdine();
            Assert.True(O.Salva());
            var Estate = O.Promozioni["estate"];

            var P = new PromozioneApplicata();
            // CaricaTypeExtra is given the Id, the owning order's type and Id, and the link table,
            // and fills the promotion's base fields together with Sconto.
            Assert.True(P.CaricaTypeExtra(Estate.Id, typeof(Ordine), O.Id, "OrdiniPromozioni"));
            Assert.Equal((Estate.Id, "estate", 0.1), (P.Id, P.Nome, P.Sconto));
            // Given the Id alone, plain Carica cannot load a PromozioneApplicata.
            Assert.False(new PromozioneApplicata().Carica(Estate.Id));
        }
    }
}
