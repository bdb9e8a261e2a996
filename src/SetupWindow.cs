/*
 * Builds a two-column setup window: the left column holds the logo, version badge, language
 * picker, heading, status, progress bar and the main buttons, and the right column runs a slide
 * carousel of illustrations with French or English text. Pressing the primary button creates an
 * InstallRunner, runs its Install on a worker task, and polls its Stage string every 150 ms on the
 * UI thread to update the status and progress. The result sets ExitCode. A zero code with a final
 * stage of "done" switches the window to a completed state where the primary button opens the
 * installed program; any other result offers a retry. Changing the language sets
 * SetupLocale.English and then rewrites the visible text through RefreshLanguage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
sealed class SetupWindow : Form {
    internal static readonly Color Graphite = Color.FromArgb(22, 24, 26), Copper = Color.FromArgb(221, 166, 132);
    static readonly Color Surface = Color.FromArgb(31, 34, 36), Ink = Color.FromArgb(243, 238, 230), Muted = Color.FromArgb(195, 185, 175);
    /// <summary>
    /// Each entry is the image resource name, then the French title and text. ShowSlide and the
    /// constructor use one index for this array, EnglishSlides and illustrations, so all three must
    /// keep the same length and order.
    /// </summary>
    static readonly string[][] Slides = {
        new[] { "accueil.png", "Gardez le fil.", "Retrouvez vos pages, vos favoris et vos notes dans un même atelier." },
        new[] { "ateliers.jpg", "Un atelier par client.", "Passez d’un dossier à l’autre en gardant les sessions web séparées." },
        new[] { "confidentialite.jpg", "Gardez la main sur vos données.", "Bloquez les traqueurs connus et gérez les autorisations par site. En navigation privée, les données du profil temporaire sont supprimées à la fermeture." },
        new[] { "import.png", "Emportez vos repères.", "Importez les favoris et leurs dossiers depuis Chrome ou Edge vers l’atelier de votre choix." },
        new[] { "ecran-partage.jpg", "Comparez sans perdre le contexte.", "Affichez deux pages côte à côte dans un même atelier." } };
    /// <summary>
    /// Holds the English title and text at the same index as Slides; there is no image column.
    /// </summary>
    static readonly string[][] EnglishSlides = {
        new[] { "Pick up where you left off.", "Keep your pages, bookmarks and notes together in one workspace." },
        new[] { "A workspace for each client.", "Switch between projects while keeping their web sessions separate." },
        new[] { "Stay in control of your data.", "Block known trackers and manage permissions by site. Private browsing clears the temporary profile when you close the session." },
        new[] { "Bring your bookmarks.", "Import bookmarks and folders from Chrome or Edge into the workspace you choose." },
        new[] { "Compare pages side by side.", "View two pages at once in the same workspace." } };
    readonly Label heading, introduction, status, slideTitle, slideText, count;
    readonly Button primary, dismiss, playback, previous, next, credits;
    readonly Label badge; readonly ComboBox language;
    readonly Showcase showcase; readonly SetupProgress progress;
    readonly TableLayoutPanel right; readonly FlowLayoutPanel navigation;
    readonly Image[] illustrations;
    readonly Image readyImage, logoImage;
    readonly System.Windows.Forms.Timer carousel, updates;
    readonly string destination;
    /// <summary>
    /// Non-null only during an install attempt: PrimaryAction creates it and clears it in its
    /// finally block. UpdateStage reads a null runner as an empty stage.
    /// </summary>
    InstallRunner runner;
    int current;
    /// <summary>
    /// Autoplay starts on only when the system's menu animation setting is on.
    /// </summary>
    bool installing, completed, playing = SystemInformation.IsMenuAnimationEnabled;
    /// <summary>
    /// Reset to null before each attempt so the first reported stage is always shown. After Install
    /// returns, it decides between success ("done") and the runtime-error message.
    /// </summary>
    string lastStage;
    internal int ExitCode { get; private set; }
    internal SetupWindow(string destination) {
        heading = TextLabel("Installation", 23, Ink, FontStyle.Bold);
        introduction = TextLabel("Installation pour votre compte Windows.", 11, Muted);
        status = TextLabel("Prêt à installer", 10, Muted);
        slideTitle = TextLabel("", 18, Ink, FontStyle.Bold);
        slideText = TextLabel("", 11, Muted);
        count = TextLabel("", 10, Muted);
        primary = ActionButton("Installer Drarenix", true);
        dismiss = ActionButton("Annuler", false);
        playback = ActionButton("Pause", false);
        previous = ActionButton("Précédent", false);
        next = ActionButton("Suivant", false);
        credits = ActionButton("Crédits", false);
        badge = TextLabel("", 9, Copper, FontStyle.Bold);
        language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Langue / Language" };
        showcase = new Showcase();
        progress = new SetupProgress();
        carousel = new System.Windows.Forms.Timer { Interval = 5000 };
        updates = new System.Windows.Forms.Timer { Interval = 150 };
        // Layout is suspended while the rows are built and resumed once at the end of the
        // constructor.
        SuspendLayout();
        this.destination = destination;
        Text = "Installer Drarenix"; Font = new Font("Segoe UI", 10); BackColor = Graphite; ForeColor = Ink;
        // Sizes below are given at 96 dpi and scaled to the display.
        AutoScaleMode = AutoScaleMode.Dpi; AutoScaleDimensions = new SizeF(96, 96);
        ClientSize = new Size(1000, 620); MinimumSize = new Size(780, 525); MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        // Converts in Slides order, so illustrations[i] belongs to slide i.
        illustrations = Array.ConvertAll(Slides, slide => LoadImage(slide[0]));
        readyImage = LoadImage("monogramme.png");
        logoImage = LoadImage("signature.png");
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = Padding.Empty };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 66));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        var left = Column(Graphite, new Padding(28, 30, 24, 22));
        var mark = new PictureBox { Image = logoImage, Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom,
            AccessibleName = "Logo Drarenix" };
        var actions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Margin = Padding.Empty };
        actions.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
        actions.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
        actions.Controls.Add(primary, 0, 0); actions.Controls.Add(dismiss, 0, 1);
        primary.Dock = dismiss.Dock = DockStyle.Fill;
        // Each Add appends one row. A height of 0 makes a 100% row that takes the remaining space.
        // The empty Panel below therefore pushes status, progress and actions to the bottom, and
        // the showcase fills the right column.
        Add(left, mark, 60); Add(left, badge, 55); language.Items.AddRange(new object[] { "Français", "English" });
        // Set before the SelectedIndexChanged handler is attached, so it does not fire that
        // handler; RefreshLanguage is called explicitly afterwards.
        language.SelectedIndex = SetupLocale.English ? 1 : 0; Add(left, language, 44);
        Add(left, heading, 86); Add(left, introduction, 64); Add(left, new Panel(), 0);
        Add(left, status, 44); Add(left, progress, 24); Add(left, actions, 98);
        right = Column(Surface, new Padding(24, 27, 24, 22));
        navigation = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Margin = Padding.Empty };
        previous.Click += delegate { MoveSlide(-1); }; next.Click += delegate { MoveSlide(1); };
        playback.Click += delegate { playing = !playing; UpdatePlayback(); };
        credits.Click += delegate {
            // Picks the credits resource for the current language when clicked. The reader is
            // disposed after the text is shown.
            using (var reader = new StreamReader(InstallRunner.Resource(L("credits.txt", "credits-en.txt"))))
                MessageBox.Show(this, reader.ReadToEnd(), L("Crédits des visuels", "Image credits"), MessageBoxButtons.OK);
        };
        // Fixed size with centred text, so the "n / 5" counter keeps a constant width between the
        // navigation buttons.
        count.AutoSize = false; count.Width = 66; count.Height = 35; count.TextAlign = ContentAlignment.MiddleCenter;
        navigation.Controls.AddRange(new Control[] { previous, count, next, playback, credits });
        Add(right, showcase, 0); Add(right, slideTitle, 61); Add(right, slideText, 86); Add(right, navigation, 38);
        layout.Controls.Add(left, 0, 0); layout.Controls.Add(right, 1, 0); Controls.Add(layout);
        primary.Click += async delegate { await PrimaryAction(); };
        dismiss.Click += delegate { Close(); };
        // Blocks every close while an install runs, including the title-bar close, because the
        // dismiss button is disabled only through PrimaryAction.
        FormClosing += delegate(object sender, FormClosingEventArgs eventArgs) { if (installing) eventArgs.Cancel = true; };
        AcceptButton = primary; CancelButton = dismiss;
        // Wraps around: with five slides, index 4 moves to (4 + 1) % 5 = 0.
        carousel.Tick += delegate { ShowSlide((current + 1) % Slides.Length, true); };
        updates.Tick += delegate { UpdateStage(); };
        language.SelectedIndexChanged += delegate {
            SetupLocale.English = language.SelectedIndex == 1;
            RefreshLanguage();
        };
        RefreshLanguage();
        // UpdatePlayback stops and restarts the carousel, so the first 5-second interval counts
        // from when the window appears.
        Shown += delegate { UpdatePlayback(); };
        ResumeLayout(true);
    }
    static string L(string french, string english) { return SetupLocale.Text(french, english); }
    void RefreshLanguage() {
        string version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        badge.Text = "VERSION " + version + "  ·  WINDOWS x64";
        Text = L("Installer Drarenix", "Install Drarenix");
        heading.Text = L("Installation", "Setup");
        introduction.Text = L("Installation pour votre compte Windows.", "Installs for your Windows account.");
        // This also replaces a failure message or a "Try again" label left by an earlier attempt
        // with the ready-state text.
        status.Text = L("Prêt à installer", "Ready to install");
        primary.Text = L("Installer Drarenix", "Install Drarenix");
        dismiss.Text = L("Annuler", "Cancel");
        previous.Text = L("Précédent", "Previous");
        next.Text = L("Suivant", "Next");
        credits.Text = L("Crédits", "Credits");
        progress.AccessibleName = L("Progression de l’installation", "Installation progress");
        UpdatePlayback();
        // Redraws the current slide in the new language without animation.
        ShowSlide(current, false);
    }
    /// <summary>
    /// Copies the decoded image into a new Bitmap, because an Image created by FromStream depends
    /// on its stream, which is disposed here.
    /// </summary>
    static Image LoadImage(string name) {
        using (Stream stream = InstallRunner.Resource(name)) using (Image source = Image.FromStream(stream))
            return new Bitmap(source);
    }
    static TableLayoutPanel Column(Color color, Padding padding) { return new TableLayoutPanel {
        Dock = DockStyle.Fill, ColumnCount = 1, BackColor = color, Padding = padding, Margin = Padding.Empty }; }
    /// <summary>
    /// Example: on a fresh column, Add(left, mark, 60) raises RowCount from 0 to 1, adds a 60-pixel
    /// absolute row, and places mark in row 0.
    /// </summary>
    static void Add(TableLayoutPanel column, Control control, int height) {
        column.RowCount++; column.RowStyles.Add(new RowStyle(height == 0 ? SizeType.Percent : SizeType.Absolute, height == 0 ? 100 : height));
        control.Dock = DockStyle.Fill; column.Controls.Add(control, 0, column.RowCount - 1);
    }
    static Label TextLabel(string text, float size, Color color, FontStyle style = FontStyle.Regular) {
        return new Label { Text = text, Font = new Font("Segoe UI", size, style), ForeColor = color,
            AutoSize = false, Margin = Padding.Empty, TextAlign = ContentAlignment.MiddleLeft };
    }
    /// <summary>
    /// An accent button gets copper fill with graphite text; others get the surface colour with a
    /// grey-brown border.
    /// </summary>
    static Button ActionButton(string text, bool accent) {
        var button = new Button { Text = text, FlatStyle = FlatStyle.Flat, BackColor = accent ? Copper : Surface,
            ForeColor = accent ? Graphite : Ink, AutoSize = true, MinimumSize = new Size(78, 28),
            Margin = new Padding(0, 3, 6, 3) };
        button.FlatAppearance.BorderColor = accent ? Copper : Color.FromArgb(82, 76, 71); return button;
    }
    /// <summary>
    /// Always stops the timer first, so a start restarts the full interval. Once completed, the
    /// carousel never restarts. "Pause" is the same word in both languages.
    /// </summary>
    void UpdatePlayback() { playback.Text = playing ? "Pause" : L("Lecture", "Play"); carousel.Stop(); if (playing && !completed) carousel.Start(); }
    /// <summary>
    /// Any manual navigation turns autoplay off. Adding Slides.Length keeps the modulo
    /// non-negative: from slide 0, offset -1 gives (0 - 1 + 5) % 5 = 4.
    /// </summary>
    void MoveSlide(int offset) { playing = false; UpdatePlayback(); ShowSlide((current + offset + Slides.Length) % Slides.Length); }
    /// <summary>
    /// Animates only when the caller asks and system animation is on. Carousel ticks and navigation
    /// animate; language refreshes do not.
    /// </summary>
    void ShowSlide(int index, bool animate = true) {
        current = index; slideTitle.Text = L(Slides[index][1], EnglishSlides[index][0]);
        slideText.Text = L(Slides[index][2], EnglishSlides[index][1]);
        count.Text = (index + 1) + " / " + Slides.Length;
        showcase.AccessibleName = slideTitle.Text;
        showcase.SetImage(illustrations[index], animate && SystemInformation.IsMenuAnimationEnabled, false);
    }
    /// <summary>
    /// Runs on the UI timer while Install works on another thread. An unchanged or empty stage
    /// returns early. Stages without a case, such as "done" or "runtime-error", are still stored in
    /// lastStage but leave the display as it is.
    /// </summary>
    void UpdateStage() {
        string stage = runner == null ? "" : runner.Stage();
        if (stage == lastStage || stage.Length == 0) return;
        lastStage = stage;
        switch (stage) {
            case "verify": status.Text = L("Vérification de WebView2…", "Checking WebView2…"); progress.UpdateFill(0, true); break;
            case "runtime": status.Text = L("Téléchargement et installation de WebView2…", "Downloading and installing WebView2…"); progress.UpdateFill(0, true); break;
            case "files": status.Text = L("Installation des fichiers de Drarenix…", "Installing Drarenix files…"); progress.UpdateFill(1, false); break;
            case "register": status.Text = L("Création du raccourci et enregistrement dans Windows…", "Adding the shortcut and registering with Windows…"); progress.UpdateFill(2, false); break;
        }
    }
    /// <summary>
    /// Has three roles: after completion it opens the installed program and closes the window;
    /// during an install it ignores the click; otherwise it starts an install attempt.
    /// </summary>
    async Task PrimaryAction() {
        if (completed) {
            // If opening fails, the window stays open and shows the error, so the user can try
            // again or finish.
            try { InstallRunner.OpenMogahmo(destination); Close(); }
            catch (Exception error) { MessageBox.Show(this, error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            return;
        }
        // Guards against a second start, for example through the Enter key before the disabled
        // state takes effect.
        if (installing) return;
        installing = true; primary.Enabled = dismiss.Enabled = false; language.Enabled = false;
        status.Text = L("Préparation de l’installation…", "Preparing installation…"); lastStage = null;
        progress.UpdateFill(0, true);
        // Any exception from creating or running the runner becomes ExitCode 1; the finally block
        // always stops polling and re-enables the buttons.
        try {
            runner = new InstallRunner(destination);
            updates.Start();
            // Install runs on the thread pool so the window stays responsive while the timer polls
            // Stage.
            ExitCode = await Task.Run(() => runner.Install());
            // One last poll after Install returns, so lastStage holds the final stage even if the
            // timer missed it.
            UpdateStage();
        } catch (Exception) { ExitCode = 1; }
        finally {
            updates.Stop();
            // Disposes and clears the runner, so the next attempt starts with a new one.
            if (runner != null) runner.Dispose(); runner = null;
            installing = false; primary.Enabled = dismiss.Enabled = true;
        }
        // Success needs both a zero exit code and a final stage of "done".
        if (ExitCode == 0 && lastStage == "done") {
            completed = true; carousel.Stop(); navigation.Visible = false;
            heading.Text = L("Drarenix\r\nest prêt.", "Drarenix\r\nis ready.");
            introduction.Text = L("Retrouvez Drarenix dans le menu Démarrer.", "Find Drarenix on the Start menu.");
            status.Text = L("Installation terminée", "Installation complete");
            slideTitle.Text = L("Gardez le fil.", "Pick up where you left off.");
            slideText.Text = L("Ouvrez Drarenix pour retrouver vos pages, vos favoris et vos notes dans vos ateliers.", "Open Drarenix to find your pages, bookmarks and notes in your workspaces.");
            showcase.SetImage(readyImage, SystemInformation.IsMenuAnimationEnabled, true);
            progress.UpdateFill(3, false);
            primary.Text = L("Ouvrir Drarenix", "Open Drarenix"); dismiss.Text = L("Terminer", "Finish"); primary.Focus();
        } else {
            // A zero code without "done" is still reported as failure (1). A non-zero code from
            // Install is kept. Only after a failure does the language picker become usable again.
            if (ExitCode == 0) ExitCode = 1; language.Enabled = true;
            status.Text = lastStage == "runtime-error"
                ? L("WebView2 indisponible. Vérifiez votre connexion, puis réessayez.", "WebView2 is unavailable. Check your connection and try again.")
                : L("Installation interrompue. Fermez Drarenix s’il est ouvert, puis réessayez.", "Installation was interrupted. Close Drarenix and try again.");
            progress.UpdateFill(0, false); primary.Text = L("Réessayer", "Try again");
        }
    }
    /// <summary>
    /// Releases the timers and the bitmaps the window created; the controls are released by the
    /// base class.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            carousel.Dispose(); updates.Dispose();
            foreach (Image image in illustrations) image.Dispose();
            logoImage.Dispose(); readyImage.Dispose();
        }
        base.Dispose(disposing);
    }
}
