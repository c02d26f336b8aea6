/*
 * Shows a modal dialog where the user picks a database engine and a connection string, and hands
 * that string back to the caller. The static entry point keeps a single instance in FSD. It seeds
 * the instance with the caller's string, fills the engine list, preselects the engine derived from
 * that string, shows the form, and disposes it afterwards. Changing the engine switches the layout
 * between a file-name box with a browse button and two server combos. Browsing replaces the stored
 * string, Test tries to open a connection with it, and OK returns it.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;


namespace AlleMex.ObjectDBAccess
{
	/// <summary>
	/// The constructor is private, so an instance can only come from GetStringaDiConnessione.
	/// </summary>
	internal class FormSceltaArchivio : Form
	{
		#region Istanza di classe

		/// <summary>
		/// Holds the one open dialog. While it is set, further calls return null, and the selection
		/// handler reads controls through it.
		/// </summary>
		static FormSceltaArchivio FSD = null;

		/// <summary>
		/// If the user presses OK without browsing, the caller's own string comes back unchanged.
		/// CambioTipoDatabase only decides whether the engine combo can be changed.
		/// </summary>
		public static String GetStringaDiConnessione(String StringaDiConnessione, Boolean CambioTipoDatabase=false)
		{
			// A second request while the dialog is open returns null, the same result as a
			// cancelled dialog.
			if (FSD != null)
				return null;

			FSD = new FormSceltaArchivio();
			try
			{
				FSD.StringaDiConnessione = StringaDiConnessione;
				// The list must be filled before Text is set. When the text matches an item, the
				// combo selects it, and the selection handler then lays out the fields.
				FSD.AggiornaListaOrigineDati();

				cTipoDatabase.eTipoDatabase T = cTipoDatabase.CalcolaTipoDataBase(StringaDiConnessione);
				FSD.OrigineDati.Text = StringEnum.GetStringValue(T);

				if (CambioTipoDatabase)
					FSD.OrigineDati.Enabled = true;
				else
					FSD.OrigineDati.Enabled = false;

				// Only OK returns a value. Annulla sets Abort, so it yields null.
				if (FSD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					return FSD.StringaDiConnessione;

				return null;
			}
			finally
			{
				// This runs even if the dialog throws, so FSD is cleared and later calls can open
				// it again.
				FSD.Dispose();
				FSD = null;
			}
		}

		#endregion

		#region Funzioni di Inizializzazione

		/// <summary>
		/// Starts as the caller's string and is replaced only by a successful browse. Test and OK
		/// read this field, not the text in NomeDatabase.
		/// </summary>
		private String StringaDiConnessione = "";

		private FormSceltaArchivio()
		{
			this.InitializeComponent();
		}

		private void AggiornaListaOrigineDati()
		{
			OrigineDati.Items.Clear();

			String Descrizione = "";
			// Tries every engine from Access to SQLServer_File. A value that fails to map to a
			// description is left out of the list.
			for (var Tipo = cTipoDatabase.eTipoDatabase.Access; Tipo <= cTipoDatabase.eTipoDatabase.SQLServer_File; Tipo++)
			{
				try
				{
					Descrizione = StringEnum.GetStringValue(Tipo);
					OrigineDati.Items.Add(Descrizione);
				}
				catch
				{
				}
			}
		}

		#endregion

		#region Gestione Eventi Maschera

		private void NomeDatabase_MouseMove(object sender, MouseEventArgs e)
		{
			// With empty text the earlier tooltip stays as it was.
			if (!String.IsNullOrEmpty(NomeDatabase.Text))
				toolTip1.SetToolTip(NomeDatabase, NomeDatabase.Text);
		}

		/// <summary>
		/// Setting DialogResult on a modal form closes it and ends ShowDialog.
		/// </summary>
		private void bAnnulla_Click(object sender, EventArgs e)
		{
			// Any result other than OK makes GetStringaDiConnessione return null.
			this.DialogResult = System.Windows.Forms.DialogResult.Abort;
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// An empty stored string returns silently, with no message. Text typed into NomeDatabase
		/// is never tested, because only the stored field is used.
		/// </summary>
		private void bTest_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(StringaDiConnessione))
				return;

			DB_AccessBase DB = null;
			try
			{
				DB = new DB_AccessBase(StringaDiConnessione, eTipoMessaggi.Nessuno, null, null);

				if (DB.ApriConnessioneChiusa())
					MessageBox.Show("Test Riuscito con Successo");
				else
					MessageBox.Show("Test NON Riuscito");
			}
			catch (Exception) { MessageBox.Show("Test NON Riuscito"); }
			finally
			{
				// The connection object is disposed even when opening it throws.
				if (DB != null)
					DB.Dispose();
			}
		}

		private void SceltaDatabase_Click(object sender, EventArgs e)
		{
			// A null result means the browse was cancelled, and the previous string and displayed
			// name are kept.
			String Scelta = DBObject_Utils.SceltaStringaDiConnessione(StringaDiConnessione, false);
			if (Scelta == null)
				return;
			StringaDiConnessione = Scelta;
			// The box shows only the database name taken from the string, while the field keeps
			// the full string.
			NomeDatabase.Text = DBObject_Utils.GetNomeDBDaStringa(Scelta);
		}

		private void OrigineDati_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The displayed text must be one of the descriptions added by
			// AggiornaListaOrigineDati, or Parse cannot map it back.
			_TipoDatabase = (cTipoDatabase.eTipoDatabase)StringEnum.Parse(typeof(cTipoDatabase.eTipoDatabase), FSD.OrigineDati.Text);
			// An engine without a case here leaves the current layout as it is.
			switch (_TipoDatabase)
			{
				// File-based types share the file-name box and browse button, and the name is
				// cleared on every switch.
				case cTipoDatabase.eTipoDatabase.Access:
				case cTipoDatabase.eTipoDatabase.SQLServerCE:
				case cTipoDatabase.eTipoDatabase.SQLServer_File:
					lNomeDatabase.Text = "Nome file di Database:";
					// Only the displayed name is cleared. StringaDiConnessione keeps its value, so
					// OK still returns the earlier string.
					NomeDatabase.Text = "";

					NomeDatabase.Visible = true;
					bSfoglia.Visible = true;
					NomiServer.Visible = false;
					bAggiorna.Visible = false;

					lNomeDatabase_SQLServer.Visible = false;
					NomiDatabase_SQLServer.Visible = false;
					break;
				// Server mode swaps in the two combos and empties both lists.
				case cTipoDatabase.eTipoDatabase.SQLServer:
					lNomeDatabase.Text = "Nomi dei Server:";

					NomeDatabase.Visible = false;
					bSfoglia.Visible = false;
					NomiServer.Items.Clear();
					NomiServer.Visible = true;
					bAggiorna.Visible = true;

					lNomeDatabase_SQLServer.Visible = true;
					NomiDatabase_SQLServer.Items.Clear();
					NomiDatabase_SQLServer.Visible = true;
					break;
			}
		}
		#endregion

		/// <summary>
		/// Written by the selection handler. In this code it is read only by the switch that
		/// follows.
		/// </summary>
		private cTipoDatabase.eTipoDatabase _TipoDatabase;

		#region Chiusura di Oggetti e risorse Utilizzate

		/// <summary>
		/// Free up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns toolTip1, so the tooltip is released together with the form.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Componenti di Inizializzazione

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSceltaArchivio));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.bSfoglia = new System.Windows.Forms.PictureBox();
            this.pPrincipale = new System.Windows.Forms.Panel();
            this.lNomeDatabase = new System.Windows.Forms.Label();
            this.NomeDatabase = new System.Windows.Forms.TextBox();
            this.lOrigineDati = new System.Windows.Forms.Label();
            this.Informazione = new System.Windows.Forms.Label();
            this.OrigineDati = new System.Windows.Forms.ComboBox();
            this.pMenu = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bAnnulla = new System.Windows.Forms.Button();
            this.bTest = new System.Windows.Forms.Button();
            this.NomiServer = new System.Windows.Forms.ComboBox();
            this.bAggiorna = new System.Windows.Forms.PictureBox();
            this.lNomeDatabase_SQLServer = new System.Windows.Forms.Label();
            this.NomiDatabase_SQLServer = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.bSfoglia)).BeginInit();
            this.pPrincipale.SuspendLayout();
            this.pMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bAggiorna)).BeginInit();
            this.SuspendLayout();
            // 
            // bSfoglia
            // 
            this.bSfoglia.Image = ((System.Drawing.Image)(resources.GetObject("bSfoglia.Image")));
            this.bSfoglia.Location = new System.Drawing.Point(343, 178);
            this.bSfoglia.Name = "bSfoglia";
            this.bSfoglia.Size = new System.Drawing.Size(31, 22);
            this.bSfoglia.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.bSfoglia.TabIndex = 11;
            this.bSfoglia.TabStop = false;
            this.toolTip1.SetToolTip(this.bSfoglia, "Ricerca Database");
            this.bSfoglia.Click += new System.EventHandler(this.SceltaDatabase_Click);
            // 
            // pPrincipale
            // 
            this.pPrincipale.Controls.Add(this.NomiDatabase_SQLServer);
            this.pPrincipale.Controls.Add(this.lNomeDatabase_SQLServer);
            this.pPrincipale.Controls.Add(this.bSfoglia);
            this.pPrincipale.Controls.Add(this.lNomeDatabase);
            this.pPrincipale.Controls.Add(this.NomeDatabase);
            this.pPrincipale.Controls.Add(this.lOrigineDati);
            this.pPrincipale.Controls.Add(this.Informazione);
            this.pPrincipale.Controls.Add(this.OrigineDati);
            this.pPrincipale.Controls.Add(this.bAggiorna);
            this.pPrincipale.Controls.Add(this.NomiServer);
            this.pPrincipale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pPrincipale.Location = new System.Drawing.Point(0, 0);
            this.pPrincipale.Name = "pPrincipale";
            this.pPrincipale.Size = new System.Drawing.Size(386, 276);
            this.pPrincipale.TabIndex = 6;
            // 
            // lNomeDatabase
            // 
            this.lNomeDatabase.AutoSize = true;
            this.lNomeDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lNomeDatabase.Location = new System.Drawing.Point(18, 157);
            this.lNomeDatabase.Name = "lNomeDatabase";
            this.lNomeDatabase.Size = new System.Drawing.Size(157, 18);
            this.lNomeDatabase.TabIndex = 10;
            this.lNomeDatabase.Text = "Nome file di Database:";
            // 
            // NomeDatabase
            // 
            this.NomeDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NomeDatabase.Location = new System.Drawing.Point(21, 178);
            this.NomeDatabase.Name = "NomeDatabase";
            this.NomeDatabase.Size = new System.Drawing.Size(316, 24);
            this.NomeDatabase.TabIndex = 9;
            this.NomeDatabase.MouseMove += new System.Windows.Forms.MouseEventHandler(this.NomeDatabase_MouseMove);
            // 
            // lOrigineDati
            // 
            this.lOrigineDati.AutoSize = true;
            this.lOrigineDati.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lOrigineDati.Location = new System.Drawing.Point(18, 87);
            this.lOrigineDati.Name = "lOrigineDati";
            this.lOrigineDati.Size = new System.Drawing.Size(89, 18);
            this.lOrigineDati.TabIndex = 8;
            this.lOrigineDati.Text = "Origine Dati:";
            // 
            // Informazione
            // 
            this.Informazione.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Informazione.Location = new System.Drawing.Point(18, 18);
            this.Informazione.Name = "Informazione";
            this.Informazione.Size = new System.Drawing.Size(330, 62);
            this.Informazione.TabIndex = 7;
            this.Informazione.Text = "Immettere le informazioniper la connessione all\'origine dati selezionata oppure " +
    "sciegliere una nuova origine dati.";
            // 
            // OrigineDati
            // 
            this.OrigineDati.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OrigineDati.FormattingEnabled = true;
            this.OrigineDati.Location = new System.Drawing.Point(21, 106);
            this.OrigineDati.Name = "OrigineDati";
            this.OrigineDati.Size = new System.Drawing.Size(316, 26);
            this.OrigineDati.TabIndex = 6;
            this.OrigineDati.SelectedIndexChanged += new System.EventHandler(this.OrigineDati_SelectedIndexChanged);
            // 
            // pMenu
            // 
            this.pMenu.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.pMenu.Controls.Add(this.bOK);
            this.pMenu.Controls.Add(this.bAnnulla);
            this.pMenu.Controls.Add(this.bTest);
            this.pMenu.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pMenu.Location = new System.Drawing.Point(0, 276);
            this.pMenu.Name = "pMenu";
            this.pMenu.Size = new System.Drawing.Size(386, 60);
            this.pMenu.TabIndex = 7;
            // 
            // bOK
            // 
            this.bOK.AutoSize = true;
            this.bOK.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.bOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bOK.Location = new System.Drawing.Point(202, 19);
            this.bOK.Name = "bOK";
            this.bOK.Padding = new System.Windows.Forms.Padding(7, 3, 7, 3);
            this.bOK.Size = new System.Drawing.Size(50, 31);
            this.bOK.TabIndex = 15;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bAnnulla
            // 
            this.bAnnulla.AutoSize = true;
            this.bAnnulla.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.bAnnulla.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAnnulla.Location = new System.Drawing.Point(286, 19);
            this.bAnnulla.Name = "bAnnulla";
            this.bAnnulla.Padding = new System.Windows.Forms.Padding(3);
            this.bAnnulla.Size = new System.Drawing.Size(71, 31);
            this.bAnnulla.TabIndex = 14;
            this.bAnnulla.Text = "Annulla";
            this.bAnnulla.UseVisualStyleBackColor = true;
            this.bAnnulla.Click += new System.EventHandler(this.bAnnulla_Click);
            // 
            // bTest
            // 
            this.bTest.AutoSize = true;
            this.bTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bTest.Location = new System.Drawing.Point(21, 19);
            this.bTest.Name = "bTest";
            this.bTest.Padding = new System.Windows.Forms.Padding(3);
            this.bTest.Size = new System.Drawing.Size(137, 31);
            this.bTest.TabIndex = 13;
            this.bTest.Text = "Test Connessione";
            this.bTest.UseVisualStyleBackColor = true;
            this.bTest.Click += new System.EventHandler(this.bTest_Click);
            // 
            // NomiServer
            // 
            this.NomiServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NomiServer.FormattingEnabled = true;
            this.NomiServer.Location = new System.Drawing.Point(21, 176);
            this.NomiServer.Name = "NomiServer";
            this.NomiServer.Size = new System.Drawing.Size(316, 26);
            this.NomiServer.TabIndex = 12;
            // 
            // bAggiorna
            // 
            this.bAggiorna.Image = ((System.Drawing.Image)(resources.GetObject("bAggiorna.Image")));
            this.bAggiorna.Location = new System.Drawing.Point(341, 178);
            this.bAggiorna.Name = "bAggiorna";
            this.bAggiorna.Size = new System.Drawing.Size(33, 24);
            this.bAggiorna.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.bAggiorna.TabIndex = 13;
            this.bAggiorna.TabStop = false;
            this.toolTip1.SetToolTip(this.bAggiorna, "Aggiorna Nomi Server");
            // 
            // lNomeDatabase_SQLServer
            // 
            this.lNomeDatabase_SQLServer.AutoSize = true;
            this.lNomeDatabase_SQLServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lNomeDatabase_SQLServer.Location = new System.Drawing.Point(18, 212);
            this.lNomeDatabase_SQLServer.Name = "lNomeDatabase_SQLServer";
            this.lNomeDatabase_SQLServer.Size = new System.Drawing.Size(204, 18);
            this.lNomeDatabase_SQLServer.TabIndex = 15;
            this.lNomeDatabase_SQLServer.Text = "Seleziona Nome di Database:";
            // 
            // NomiDatabase_SQLServer
            // 
            this.NomiDatabase_SQLServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NomiDatabase_SQLServer.FormattingEnabled = true;
            this.NomiDatabase_SQLServer.Location = new System.Drawing.Point(21, 231);
            this.NomiDatabase_SQLServer.Name = "NomiDatabase_SQLServer";
            this.NomiDatabase_SQLServer.Size = new System.Drawing.Size(316, 26);
            this.NomiDatabase_SQLServer.TabIndex = 16;
            // 
            // FormSceltaArchivio
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 336);
            this.ControlBox = false;
            this.Controls.Add(this.pPrincipale);
            this.Controls.Add(this.pMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSceltaArchivio";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scelta Stringa di Connessione";
            ((System.ComponentModel.ISupportInitialize)(this.bSfoglia)).EndInit();
            this.pPrincipale.ResumeLayout(false);
            this.pPrincipale.PerformLayout();
            this.pMenu.ResumeLayout(false);
            this.pMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bAggiorna)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#region IComponentIMPLEMENTAZIONE variabili

		/// <summary>
		/// Created in InitializeComponent and disposed in Dispose(bool).
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel pPrincipale;
		private System.Windows.Forms.PictureBox bSfoglia;
		private System.Windows.Forms.Label lNomeDatabase;
		private System.Windows.Forms.TextBox NomeDatabase;
		private System.Windows.Forms.Label lOrigineDati;
		private System.Windows.Forms.Label Informazione;
		private System.Windows.Forms.ComboBox OrigineDati;
		private System.Windows.Forms.Panel pMenu;
		private System.Windows.Forms.Button bAnnulla;
		private System.Windows.Forms.Button bTest;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.ComboBox NomiServer;
		private System.Windows.Forms.PictureBox bAggiorna;
		private System.Windows.Forms.Label lNomeDatabase_SQLServer;
		private System.Windows.Forms.ComboBox NomiDatabase_SQLServer;

		#endregion
	}
}
