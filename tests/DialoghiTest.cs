/*
 * Drives the library's connection and database dialogs with no user: Finestre.Rispondi runs the
 * call that opens them and passes each window that comes up to the next handler in the order
 * given. ScegliFile answers a file dialog with a path and records its filter names. Each test then
 * checks what the handlers saw and what the call returned.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlleMex.ObjectDBAccess;
using Xunit;

public class DialoghiTest
{
    [Fact]
    public void LaFinestraDiConnessioneProvaERestituisceLaStringa()
    {
        using (var A = new Archivio())
        {
            string[] Origini = null;
            string Origine = null;
            bool Immagini = false;
            string Scelta = null;
            // The first handler reads the dialog as it opens and presses bTest; the second presses
            // bOK, after which the returned string equals the one passed in, since no field was
            // changed.
            var Testi = Finestre.Rispondi(() => Scelta = DBObject_Utils.SceltaStringaDiConnessione(A.Connessione, true), DialogResult.OK,
                F =>
                {
                    var Combo = Finestre.Controllo<ComboBox>(F, "OrigineDati");
                    Origini = Combo.Items.Cast<string>().ToArray();
                    Origine = Combo.Text;
                    Immagini = Finestre.Controllo<PictureBox>(F, "bSfoglia").Image != null && Finestre.Controllo<PictureBox>(F, "bAggiorna").Image != null;
                    Finestre.Controllo<Button>(F, "bTest").PerformClick();
                },
                F => Finestre.Controllo<Button>(F, "bOK").PerformClick());
            Assert.Equal(A.Connessione, Scelta);
            Assert.Equal(4, Origini.Length);
            Assert.Equal("Microsoft SQL Server Compact", Origine);
            Assert.True(Immagini);
            Assert.Equal(new[] { "Test Riuscito con Successo" }, Testi);

            // Pressing bAnnulla instead of bOK makes SceltaStringaDiConnessione return null.
            Finestre.Rispondi(() => Scelta = DBObject_Utils.SceltaStringaDiConnessione(A.Connessione, true), DialogResult.OK,
                F => Finestre.Controllo<Button>(F, "bAnnulla").PerformClick());
            Assert.Null(Scelta);
        }
    }

    [Fact]
    public void LOrigineDatiDisponeICampiESfogliaSceglieUnAltroArchivio()
    {
        using (var A = new Archivio())
        using (var B = new Archivio())
        {
            bool[] Visibili = null;
            string NomeMostrato = null;
            string Scelta = null;
            var Filtri = new System.Collections.Generic.List<string>();
            var Testi = Finestre.Rispondi(() => Scelta = DBObject_Utils.SceltaStringaDiConnessione(A.Connessione, true), DialogResult.OK,
                F =>
                {
                    var Combo = Finestre.Controllo<ComboBox>(F, "OrigineDati");
                    // Choosing SQL Server hides NomeDatabase and shows NomiServer. The origin is
                    // set back to SQL Server Compact before bSfoglia is clicked, and the file
                    // dialog then lists only the Compact filter.
                    Combo.SelectedItem = "Microsoft SQL Server";
                    Visibili = new[] { Finestre.Controllo<TextBox>(F, "NomeDatabase").Visible, Finestre.Controllo<ComboBox>(F, "NomiServer").Visible };
                    Combo.SelectedItem = "Microsoft SQL Server Compact";
                    Finestre.Clic(Finestre.Controllo<PictureBox>(F, "bSfoglia"));
                },
                Finestre.ScegliFile(B.File, Filtri),
                F =>
                {
                    NomeMostrato = Finestre.Controllo<TextBox>(F, "NomeDatabase").Text;
                    Finestre.Controllo<Button>(F, "bTest").PerformClick();
                },
                F => Finestre.Controllo<Button>(F, "bOK").PerformClick());
            Assert.Equal(new[] { false, true }, Visibili);
            Assert.Equal(new[] { "Archivio SQL Server Compact" }, Filtri);
            Assert.Equal(B.File, NomeMostrato);
            // The chosen string is parsed with SqlConnectionStringBuilder only to read its Data
            // Source, which must be the file picked in the dialog.
            Assert.Equal(B.File, new System.Data.SqlClient.SqlConnectionStringBuilder(Scelta).DataSource);
            Assert.Equal(new[] { "Test Riuscito con Successo" }, Testi);
        }
    }

    [Fact]
    public void CreaDatabaseChiedeIlFileECreaLeTabelle()
    {
        using (var A = new Archivio())
        {
            // A random name in the temp folder gives a file that does not exist yet; the finally
            // block deletes it even when an assertion fails.
            string Nuovo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sdf");
            bool Creato = false;
            var Filtri = new System.Collections.Generic.List<string>();
            Finestre.Rispondi(() => Creato = DBObject_Utils.CreaDatabase(), DialogResult.OK, Finestre.ScegliFile(Nuovo, Filtri));
            try
            {
                // Called with no arguments, CreaDatabase offers all three engine filters, and the
                // database it creates at the picked path is reported as up to date.
                Assert.Equal(new[] { "Archivio Access", "Archivio SQL Server", "Archivio SQL Server Compact" }, Filtri);
                Assert.True(Creato);
                Assert.True(DBObject_Utils.IsAggiornatoDatabase("Data Source=" + Nuovo, ""));
            }
            finally
            {
                File.Delete(Nuovo);
            }
        }
    }
}
