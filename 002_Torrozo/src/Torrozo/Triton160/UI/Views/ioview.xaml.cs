/*
 * Builds the IO panel at runtime and keeps it current. On first load, one set of controls is
 * created for each DI, DO, AI and AO entry the IO lists return, and each control is stored in a
 * dictionary keyed by that entry's name (the tuple's third item). The first time the view becomes
 * visible, a one-second periodic job starts calling Poll. Poll reads the dictionary keys on the
 * dispatcher, asks the UI system's WCF query for their values, then writes the results back to the
 * toggle buttons and value labels on the dispatcher. The visibility flag is the only state read
 * outside the dispatcher; hiding the view does not stop the job, Poll just returns early.
 */
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Concurrent;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// IOView.xaml 的交互逻辑
    /// </summary>
    public partial class IOView : UserControl
    {
        /// <summary>
        /// Guards IOView_Loaded, because WPF raises Loaded again each time the control re-enters
        /// the visual tree. Without it, every reload would add another full set of controls to the
        /// panels, while the dictionaries would point only at the newest ones.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Created once, on the first change to visible, and kept for the life of the view; nothing
        /// in this class stops or disposes it.
        /// </summary>
        private PeriodicJob _timer;
        /// <summary>
        /// Volatile because Poll reads it outside the dispatcher, while IOView_IsVisibleChanged
        /// writes it on the UI thread.
        /// </summary>
        private volatile bool _isVisible;

        public IOView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(IOView_Loaded);
            this.IsVisibleChanged += IOView_IsVisibleChanged;
        }

        void IOView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors IsVisible into the flag Poll checks, so a hidden view skips the query
            // entirely.
            _isVisible = IsVisible;
            // The null check starts the job only once; later hide/show cycles reuse it. If this
            // fires before Loaded has filled the dictionaries, Poll's first pass sends an empty
            // key list.
            if (_isVisible && _timer == null)
                _timer = new PeriodicJob(1000, Poll, "IOView", true, true);
        }

        /// <summary>
        /// Once a second while the view is visible: RT's values under the IO names (null when RT
        /// was not reached) are shown, DI/DO buttons checked when on, AI/AO labels with the value.
        /// </summary>
        private bool Poll()
        {
            // A skipped pass still returns true, as do all other exits of Poll.
            if (!_isVisible)
                return true;
            List<string> keys = null;
            // Keys are read on the UI thread, where the dictionaries are filled. The ascii label
            // dictionaries share their keys with the decimal ones, since both are keyed by the IO
            // name. So listing only the decimal dictionaries covers both: an AI named "ABCx" is
            // sent once, yet both of its labels are updated below.
            Dispatcher.Invoke(new Action(() => keys = _dicDiButton.Keys.Concat(_dicDoButton.Keys)
                .Concat(_dicAiValueDecimal.Keys).Concat(_dicAoValueDecimal.Keys).ToList()));
            // The query runs between the two dispatcher calls rather than inside one, so the UI
            // thread is not held while it waits.
            var values = Singleton<Triton160UiSystem>.Instance.WCF.Query.PollData(keys);
            // On null, the controls keep whatever they last showed until a later pass returns
            // values.
            if (values == null)
                return true;
            Dispatcher.Invoke(new Action(() =>
            {
                foreach (var button in _dicDiButton.Concat(_dicDoButton))
                    button.Value.IsChecked = values[button.Key] as bool?;
                foreach (var label in _dicAiValueAscii.Concat(_dicAiValueDecimal).Concat(_dicAoValueAscii).Concat(_dicAoValueDecimal))
                    label.Value.Content = values[label.Key];
            }));
            return true;
        }

        void IOView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;
            // Set before the Init calls, so the guard holds even if one of them throws partway.
            _isLoaded = true;
            InitDi();
            InitDo();
            InitAi();
            InitAo();
        }

        #region DI

        /// <summary>
        /// Keyed by IO name; this dictionary supplies keys to Poll and receives the polled on/off
        /// state. A click still toggles a button locally until the next pass overwrites it.
        /// </summary>
        private Dictionary<string, ToggleButton> _dicDiButton = new Dictionary<string, ToggleButton>();
        private void InitDi()
        {
            // Each entry is a tuple: Item1 is shown after "DI-" in the caption, and Item3 is both
            // the dictionary key and the source of the caption's name part.
            var ioList = IOManager.Instance.GetIONameList(IOType.DI);
            foreach (var io in ioList)
            {
                ToggleButton tb = new ToggleButton();
                // Substring(2) drops the first two characters of the name and throws if the name
                // is shorter than two. For example, Item1 3 with Item3 "ABcd" gives "DI-3: cd".
                tb.Content = string.Format("DI-{0}: {1}", io.Item1, io.Item3.Substring(2));
                // The whole tuple is kept on the control, not just the name.
                tb.Tag = io;
                tb.Height = 23;
                tb.Padding = new Thickness(2, 0, 0, 0);
                tb.Margin = new Thickness(5, 3, 0, 0);
                tb.Width = 250;
                tb.FontSize = 13;
                tb.Foreground = new SolidColorBrush(Colors.Black);
                tb.Focusable = false;
                tb.HorizontalContentAlignment = HorizontalAlignment.Left;
                tb.Background = new SolidColorBrush(Colors.LightGray);
                // A duplicate name overwrites the earlier dictionary entry, but both buttons
                // remain in the panel, so only the later one is updated by Poll.
                _dicDiButton[io.Item3] = tb;
                this.diPanel.Children.Add(tb);
            }
        }
        #endregion

        #region DO

        private Dictionary<string, ToggleButton> _dicDoButton = new Dictionary<string, ToggleButton>();
        /// <summary>
        /// Holds the checkbox beside each DO button, keyed by the same name; Poll neither reads nor
        /// writes it.
        /// </summary>
        private Dictionary<string, CheckBox> _dicDoCheckBox = new Dictionary<string, CheckBox>();
        private void InitDo()
        {
            var ioList = IOManager.Instance.GetIONameList(IOType.DO);
            foreach (var io in ioList)
            {
                // Each DO row is a horizontal strip: a checkbox inside a Viewbox, followed by the
                // toggle button.
                StackPanel sp = new StackPanel();
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                Viewbox viewbox = new Viewbox();
                // The 30x30 Viewbox scales the checkbox up, and the negative margin pulls it tight
                // against the neighbouring rows.
                viewbox.Margin = new Thickness(-1);
                viewbox.Width = 30;
                viewbox.Height = 30;
                CheckBox cb = new CheckBox();
                cb.Tag = io;
                cb.VerticalAlignment = VerticalAlignment.Center;
                cb.Margin = new Thickness(5, 0, 2, 0);
                _dicDoCheckBox[io.Item3] = cb;
                viewbox.Child = cb;
                sp.Children.Add(viewbox);

                ToggleButton tb = new ToggleButton();
                // Same caption rule as DI: two leading characters of the name are dropped.
                tb.Content = string.Format("DO-{0}: {1}", io.Item1, io.Item3.Substring(2));
                tb.Tag = io;
                tb.Height = 25;
                tb.Padding = new Thickness(2, 0, 0, 0);
                tb.Margin = new Thickness(0, 1, 0, 0);
                tb.Width = 250;
                tb.FontSize = 13;
                tb.Foreground = new SolidColorBrush(Colors.Black);
                tb.Focusable = false;
                tb.HorizontalContentAlignment = HorizontalAlignment.Left;
                tb.Background = new SolidColorBrush(Colors.LightGray);
                _dicDoButton[io.Item3] = tb;
                sp.Children.Add(tb);

                this.doPanel.Children.Add(sp);

            }
        }

        #endregion 

        #region AI

        /// <summary>
        /// All AI dictionaries are keyed by IO name. Poll touches only the two value-label
        /// dictionaries; the others hold the title and the input row.
        /// </summary>
        private Dictionary<string, TextBlock> _dicAiTitle = new Dictionary<string, TextBlock>();
        private Dictionary<string, Label> _dicAiValueAscii = new Dictionary<string, Label>();
        private Dictionary<string, Label> _dicAiValueDecimal = new Dictionary<string, Label>();
        private Dictionary<string, Label> _dicAiInputAscii = new Dictionary<string, Label>();
        private Dictionary<string, TextBox> _dicAiInputDecimal = new Dictionary<string, TextBox>();
        private Dictionary<string, Button> _dicAiButton = new Dictionary<string, Button>();

        /// <summary>
        /// Per-name conversion slots: one turns a raw short into display text, the other turns
        /// entered text back into a short.
        /// </summary>
        private Dictionary<string, Func<short, string>> _dicAiDisplayConverter = new Dictionary<string, Func<short, string>>();
        private Dictionary<string, Func<string, short>> _dicAiSetPointConverter = new Dictionary<string, Func<string, short>>();

        private void InitAi()
        {
            var ioList = IO.GetIONameList(IOType.AI);
            foreach (var io in ioList)
            {
                // Each AI card is a fixed 240x90 grey panel, stacked as title, value row (ascii
                // and decimal labels) and input row (ascii label, decimal text box, set button).
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Vertical;
                sp.Margin = new Thickness(5, 5, 0, 0);
                sp.Background = new SolidColorBrush(Colors.LightGray);
                sp.Width = 240;
                sp.Height = 90;

                TextBlock title = new TextBlock();
                // Substring(3) drops three leading characters here, unlike two for DI/DO, and
                // throws for names shorter than three. For example, Item3 "ABCx" shows as "x".
                title.Text = string.Format("AI-{0}: {1}", io.Item1, io.Item3.Substring(3));
                title.Tag = io;
                title.Height = 25;
                title.Margin = new Thickness(2, 5, 0, 0);
                title.Padding = new Thickness(3, 0, 0, 0);
                title.TextAlignment = TextAlignment.Left;
                title.FontSize = 13;
                title.Width = 240;
                _dicAiTitle[io.Item3] = title;
                sp.Children.Add(title);

                StackPanel spValue = new StackPanel();
                spValue.Orientation = Orientation.Horizontal;

                // Value-row labels are filled by Poll; both get the same polled value.
                Label ascii = new Label();
                ascii.BorderThickness = new Thickness(1);
                ascii.BorderBrush = new SolidColorBrush(Colors.DimGray);
                ascii.Width = 80;
                ascii.Height = 25;
                ascii.FontSize = 13;
                ascii.Tag = io;
                ascii.Margin = new Thickness(2, 2, 0, 0);
                _dicAiValueAscii[io.Item3] = ascii;
                spValue.Children.Add(ascii);

                Label decimalValue = new Label();
                decimalValue.BorderThickness = new Thickness(1);
                decimalValue.BorderBrush = new SolidColorBrush(Colors.DimGray);
                decimalValue.Width = 80;
                decimalValue.Height = 25;
                decimalValue.FontSize = 13;
                decimalValue.Tag = io;
                decimalValue.Margin = new Thickness(2, 2, 0, 0);
                _dicAiValueDecimal[io.Item3] = decimalValue;
                spValue.Children.Add(decimalValue);

                sp.Children.Add(spValue);

                StackPanel spInput = new StackPanel();
                spInput.Orientation = Orientation.Horizontal;

                // The input-row ascii field is a read-only Label, while the decimal field beside
                // it is an editable TextBox.
                Label asciiInput = new Label();
                asciiInput.BorderThickness = new Thickness(1);
                asciiInput.BorderBrush = new SolidColorBrush(Colors.DimGray);
                asciiInput.Width = 80;
                asciiInput.Height = 25;
                asciiInput.FontSize = 13;
                asciiInput.Tag = io;
                asciiInput.Margin = new Thickness(2, 2, 0, 0);
                _dicAiInputAscii[io.Item3] = asciiInput;
                spInput.Children.Add(asciiInput);

                TextBox decimalInput = new TextBox();
                decimalInput.Tag = io;
                decimalInput.Width = 80;
                decimalInput.Height = 25;
                decimalInput.Margin = new Thickness(2, 2, 0, 0);
                _dicAiInputDecimal[io.Item3] = decimalInput;
                spInput.Children.Add(decimalInput);

                Button btn = new Button();
                btn.Content = "设置";
                btn.Tag = io;
                btn.Height = 25;
                btn.Padding = new Thickness(2, 0, 0, 0);
                btn.Margin = new Thickness(3, 1, 0, 0);
                btn.Width = 60;
                btn.FontSize = 13;
                btn.Focusable = false;
                _dicAiButton[io.Item3] = btn;
                spInput.Children.Add(btn);

                sp.Children.Add(spInput);

                this.aiPanel.Children.Add(sp);
            }
        }

        #endregion 

        #region AO

        private Dictionary<string, TextBlock> _dicAoTitle = new Dictionary<string, TextBlock>();
        /// <summary>
        /// AO keeps the same per-name layout as AI, plus a checkbox per name held in
        /// _dicAoCheckBox.
        /// </summary>
        private Dictionary<string, Label> _dicAoValueAscii = new Dictionary<string, Label>();
        private Dictionary<string, Label> _dicAoValueDecimal = new Dictionary<string, Label>();
        private Dictionary<string, Label> _dicAoInputAscii = new Dictionary<string, Label>();
        private Dictionary<string, TextBox> _dicAoInputDecimal = new Dictionary<string, TextBox>();
        private Dictionary<string, Button> _dicAoButton = new Dictionary<string, Button>();
        private Dictionary<string, CheckBox> _dicAoCheckBox = new Dictionary<string, CheckBox>();

        private void InitAo()
        {
            var ioList = IOManager.Instance.GetIONameList(IOType.AO);
            foreach (var io in ioList)
            {
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Vertical;
                sp.Margin = new Thickness(5, 5, 0, 0);
                sp.Background = new SolidColorBrush(Colors.LightGray);
                sp.Width = 240;
                sp.Height = 90;

                // Unlike AI, the AO title line starts with a checkbox in a Viewbox, so the title
                // shares its row with it.
                StackPanel spTitle = new StackPanel();
                spTitle.Orientation = Orientation.Horizontal;

                Viewbox viewbox = new Viewbox();
                viewbox.Width = 30;
                viewbox.Height = 30;
                CheckBox cb = new CheckBox();
                cb.Tag = io;
                cb.VerticalAlignment = VerticalAlignment.Center;
                cb.Margin = new Thickness(5, 0, 2, 0);
                _dicAoCheckBox[io.Item3] = cb;
                viewbox.Child = cb;
                spTitle.Children.Add(viewbox);

                TextBlock title = new TextBlock();
                // Same three-character trim as the AI title.
                title.Text = string.Format("AO-{0}: {1}", io.Item1, io.Item3.Substring(3));
                title.Tag = io;
                title.Height = 25;
                title.Margin = new Thickness(2, 5, 0, 0);
                title.Padding = new Thickness(3, 0, 0, 0);
                title.TextAlignment = TextAlignment.Left;
                title.FontSize = 13;
                title.Width = 240;
                spTitle.Children.Add(title);
                sp.Children.Add(spTitle);

                StackPanel spValue = new StackPanel();
                spValue.Orientation = Orientation.Horizontal;

                Label ascii = new Label();
                ascii.BorderThickness = new Thickness(1);
                ascii.BorderBrush = new SolidColorBrush(Colors.DimGray);
                ascii.Width = 80;
                ascii.Height = 25;
                ascii.FontSize = 13;
                ascii.Tag = io;
                ascii.Margin = new Thickness(2, 2, 0, 0);
                _dicAoValueAscii[io.Item3] = ascii;
                spValue.Children.Add(ascii);

                // Together with the ascii label above, this decimal label receives the AO's polled
                // value.
                Label decimalValue = new Label();
                decimalValue.BorderThickness = new Thickness(1);
                decimalValue.BorderBrush = new SolidColorBrush(Colors.DimGray);
                decimalValue.Width = 80;
                decimalValue.Height = 25;
                decimalValue.FontSize = 13;
                decimalValue.Tag = io;
                decimalValue.Margin = new Thickness(2, 2, 0, 0);
                _dicAoValueDecimal[io.Item3] = decimalValue;
                spValue.Children.Add(decimalValue);

                sp.Children.Add(spValue);

                StackPanel spInput = new StackPanel();
                spInput.Orientation = Orientation.Horizontal;

                Label asciiInput = new Label();
                asciiInput.BorderThickness = new Thickness(1);
                asciiInput.BorderBrush = new SolidColorBrush(Colors.DimGray);
                asciiInput.Width = 80;
                asciiInput.Height = 25;
                asciiInput.FontSize = 13;
                asciiInput.Tag = io;
                asciiInput.Margin = new Thickness(2, 2, 0, 0);
                _dicAoInputAscii[io.Item3] = asciiInput;
                spInput.Children.Add(asciiInput);

                TextBox decimalInput = new TextBox();
                decimalInput.Tag = io;
                decimalInput.Width = 80;
                decimalInput.Height = 25;
                decimalInput.Margin = new Thickness(2, 2, 0, 0);
                _dicAoInputDecimal[io.Item3] = decimalInput;
                spInput.Children.Add(decimalInput);

                Button btn = new Button();
                btn.Content = "设置";
                btn.Tag = io;
                btn.Height = 25;
                btn.Padding = new Thickness(2, 0, 0, 0);
                btn.Margin = new Thickness(3, 1, 0, 0);
                btn.Width = 60;
                btn.FontSize = 13;
                btn.Focusable = false;
                // The AO set button starts disabled, while the AI set button is left enabled.
                btn.IsEnabled = false;
                _dicAoButton[io.Item3] = btn;
                spInput.Children.Add(btn);

                sp.Children.Add(spInput);

                // Cards are appended in the order the IO list returns them.
                this.aoPanel.Children.Add(sp);
            }
        }

        #endregion
    }
}
