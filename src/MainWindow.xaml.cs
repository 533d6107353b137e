/*
 * Runs a tabbed web browser window. Each page tab holds a Grid with a DockPanel, and on the first
 * navigation a WindowsFormsHost wrapping a WinForms WebBrowser is added as that panel's first
 * child. The go, Return-key, back, forward and refresh handlers find that browser through the
 * DockPanels that VisualTreeEnumHelper.GetAllControls lists for the selected tab's content.
 * Selecting the tab named "addTab" creates a new numbered tab and keeps the add tab last, and each
 * close button finds its tab by the number shared in both names. Bookmarks are read from and
 * written to a "bookmarks" table through SQLiteDatabase and appear under the first item of
 * booksmarksmenu, each opening its stored Url in a new tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using WebBrowser = System.Windows.Forms.WebBrowser;
using MessageBox = System.Windows.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace ThunderStorm
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // The number of the newest tab. TabItem_0 from the markup holds 0, and the number only
        // goes up, so a tab never takes the number of one still open.
        private Int32 lastTabNumber = 0;

        public MainWindow()
        {
            // Must run first, because it creates tabControl1, urlbox and the other named elements
            // that the lines below use.
            InitializeComponent();
            // The handler runs on every selection change, including the changes this class makes
            // itself by setting SelectedItem or SelectedIndex inside its own handlers.
            this.tabControl1.SelectionChanged += new SelectionChangedEventHandler(this.tabControl1_SelectedIndexChanged);
            // Runs in the constructor, so a database failure while loading bookmarks shows a
            // message and closes the window as soon as it is shown.
            this.create_Bookmarks();
        }

        /// <summary>
        /// Sends the selected tab's browser to the address that getURL builds from the URL box, and
        /// writes that address back into the box. An empty DockPanel first gets a new host and
        /// browser, and a panel with children is expected to hold the host at index 0.
        /// </summary>
        private void gobtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabitem = (TabItem)tabControl1.SelectedItem;
            List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
            foreach (Visual v in vlist)
            {
                // The exact-type test matches only a plain DockPanel. Tabs made in this class hold
                // a single DockPanel in their content Grid, and their header panels are in Header,
                // not Content.
                if (v.GetType() == typeof(DockPanel))
                {
                    DockPanel dpanel = (DockPanel)v;

                    if (dpanel.Children.Count > 0)
                    {
                        // The cast expects the host that the else branch adds, and it throws if
                        // some other element is first in the panel.
                        WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                        WebBrowser wb = (WebBrowser)wfh.Child;
                        String url = this.getURL();
                        this.urlbox.Text = url;
                        wb.Navigate(url);
                    }
                    else
                    {
                        WindowsFormsHost frmhosting = new WindowsFormsHost();
                        WebBrowser wb = new WebBrowser();
                        // Script error dialogs from pages are hidden for this browser.
                        wb.ScriptErrorsSuppressed = true;
                        // Only the title handler is attached when the browser is created;
                        // DocumentCompleted is attached later by prevbtn_Click or nextbtn_Click.
                        wb.DocumentTitleChanged += new EventHandler(webBrowser_DocumentTitleChanged);
                        frmhosting.Child = wb;
                        // The host goes into the panel before Navigate, so later handlers find it
                        // at Children[0] with a nonzero Count.
                        dpanel.Children.Add(frmhosting);
                        String url = this.getURL();
                        this.urlbox.Text = url;
                        wb.Navigate(url);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same navigation as gobtn_Click when Return is pressed, and also replaces the
        /// tab header with a loading image until webBrowser_DocumentTitleChanged builds a new
        /// header. Other keys are ignored.
        /// </summary>
        private void urlbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)   // Pressed the Return key
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) // CTRL+Enter Pressed
                {
                    this.appendURLSuffix(".com");
                }
                TabItem tabitem = (TabItem)tabControl1.SelectedItem;
                List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
                foreach (Visual v in vlist)
                {
                    if (v.GetType() == typeof(DockPanel))
                    {
                        DockPanel dpanel = (DockPanel)v;

                        if (dpanel.Children.Count > 0)
                        {
                            WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                            WebBrowser wb = (WebBrowser)wfh.Child;
                            String url = this.getURL();
                            this.urlbox.Text = url;

                            Image loadimg = new Image();
                            loadimg.Height = 16;
                            loadimg.VerticalAlignment = VerticalAlignment.Center;
                            loadimg.HorizontalAlignment = HorizontalAlignment.Right;
                            loadimg.Name = "tabCloseImage";
                            loadimg.Stretch = Stretch.Fill;
                            loadimg.Width = 16;
                            loadimg.Margin = new Thickness(0);
                            loadimg.Style = (Style)this.Resources["ajax-loader"];
                            // Replacing Header drops the label and close button, so the tab has no
                            // close button until the page title changes and a new header is built.
                            tabitem.Header = loadimg;

                            wb.Navigate(url);
                        }
                        else
                        {
                            WindowsFormsHost frmhosting = new WindowsFormsHost();
                            WebBrowser wb = new WebBrowser();
                            wb.ScriptErrorsSuppressed = true;
                            wb.DocumentTitleChanged += new EventHandler(webBrowser_DocumentTitleChanged);
                            frmhosting.Child = wb;
                            dpanel.Children.Add(frmhosting);
                            String url = this.getURL();
                            this.urlbox.Text = url;

                            Image loadimg = new Image();
                            loadimg.Height = 16;
                            loadimg.VerticalAlignment = VerticalAlignment.Center;
                            loadimg.HorizontalAlignment = HorizontalAlignment.Right;
                            loadimg.Name = "tabCloseImage";
                            loadimg.Stretch = Stretch.Fill;
                            loadimg.Width = 16;
                            loadimg.Margin = new Thickness(0);
                            loadimg.Style = (Style)this.Resources["ajax-loader"];
                            tabitem.Header = loadimg;

                            wb.Navigate(url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after each page load once prevbtn_Click or nextbtn_Click has attached it. It puts
        /// the loaded address in the box and hooks the Error event of the current document's
        /// window, so that Window_Error handles script errors.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.urlbox.Text = e.Url.ToString();
            ((WebBrowser)sender).Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        /// <summary>
        /// Attached to each loaded document's window by webBrowser_DocumentCompleted.
        /// </summary>
        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            e.Handled = true; // Script errors suppressed by this line
        }

        /// <summary>
        /// Rebuilds the header of the tab that owns the sender, whether or not it is selected.
        /// </summary>
        private void webBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            // The tab whose DockPanel holds the sender. A browser whose tab was closed is in no
            // tab, so no header is rebuilt for it.
            TabItem tabitem = tabControl1.Items.OfType<TabItem>().FirstOrDefault(t => t.Content != null
                && VisualTreeEnumHelper.GetAllControls((Visual)t.Content).OfType<WindowsFormsHost>().Any(h => h.Child == sender));
            if (tabitem == null)
            {
                return;
            }
            List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
            foreach (Visual v in vlist)
            {
                if (v.GetType() == typeof(DockPanel))
                {
                    DockPanel dpanel = (DockPanel)v;

                    // Children[0] is read with no count check. The tab was chosen because one of
                    // its hosts holds the sender, so its panel is not empty.
                    WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                    WebBrowser wb = (WebBrowser)wfh.Child;
                    String dytitle = "";
                    // A title longer than 15 characters is cut to its first 15. For example,
                    // "Example Domain Home Page" shows as "Example Domain " with the trailing
                    // space.
                    if (wb.DocumentTitle.Length > 15)
                    {
                        dytitle = wb.DocumentTitle.Substring(0, 15);
                    }
                    else
                    {
                        dytitle = wb.DocumentTitle;
                    }

                    // And now the header content
                    DockPanel tabheader = new DockPanel();
                    tabheader.Height = 25;
                    tabheader.HorizontalAlignment = HorizontalAlignment.Left;
                    tabheader.Name = "tabHeaderPanel";
                    tabheader.VerticalAlignment = VerticalAlignment.Top;
                    tabheader.Width = 150;

                    // The header has the same 150 by 25 layout as a new tab's header, but this
                    // label is 12 pt and top-aligned instead of 14 pt and centred.
                    Label tablabel = new Label();
                    tablabel.Content = dytitle;
                    tablabel.Height = 25;
                    tablabel.VerticalAlignment = VerticalAlignment.Top;
                    tablabel.HorizontalAlignment = HorizontalAlignment.Left;
                    tablabel.Name = "tabLabel";
                    tablabel.FontSize = 12;
                    tablabel.VerticalContentAlignment = VerticalAlignment.Top;
                    tabheader.Children.Add(tablabel);

                    Button tabclosebtn = new Button();

                    // The close button name must stay "tabCloseButton_<n>", with the n of the tab's own
                    // name "TabItem_<n>", because CloseButtonClick splits on '_' and finds the tab by it.
                    tabclosebtn.Name = "tabCloseButton_" + tabitem.Name.Split('_')[1];
                    tabclosebtn.Width = 20;
                    tabclosebtn.Height = 20;
                    tabclosebtn.Padding = new Thickness(0);
                    tabclosebtn.VerticalAlignment = VerticalAlignment.Center;
                    tabclosebtn.HorizontalAlignment = HorizontalAlignment.Right;
                    Image tabcloseimg = new Image();

                    tabcloseimg.Height = 16;
                    tabcloseimg.VerticalAlignment = VerticalAlignment.Center;
                    tabcloseimg.HorizontalAlignment = HorizontalAlignment.Right;
                    tabcloseimg.Name = "tabCloseImage";
                    tabcloseimg.Stretch = Stretch.Fill;
                    tabcloseimg.Width = 17;
                    tabcloseimg.Style = (Style)this.Resources["CloseImageStyle"];

                    tabclosebtn.Content = tabcloseimg;
                    // A new close button is made on every title change, and the earlier header and
                    // button go away with the replaced Header.
                    tabclosebtn.Click += new System.Windows.RoutedEventHandler(this.CloseButtonClick);
                    tabheader.Children.Add(tabclosebtn);

                    // This replaces the loading image set by urlbox_KeyDown, or the previous title
                    // header.
                    tabitem.Header = tabheader;
                }
            }
        }

        /// <summary>
        /// Appends the suffix to the box text and returns the result. The caller in urlbox_KeyDown
        /// ignores the returned value and relies on the box now holding the longer text.
        /// </summary>
        private String appendURLSuffix(String suffix)
        {
            String dynamicUrl = urlbox.Text;
            dynamicUrl += suffix;
            urlbox.Text = dynamicUrl;

            return dynamicUrl;
        }

        /// <summary>
        /// Turns the box text into an address. Text that contains a listed domain ending becomes an
        /// absolute http address, and any other text becomes a Google search URL.
        /// </summary>
        private String getURL()
        {
            String dynamicUrl = urlbox.Text;

            String[] suffixes = { ".com", ".org", ".net", ".gov", ".in", ".uk" };
            Boolean hassuffix = false;

            foreach (String s in suffixes)
            {
                // Contains matches anywhere and is case-sensitive. So "news.company.internal"
                // counts through ".com" and "site.info" through ".in", while "EXAMPLE.COM" finds
                // no ending and becomes a search.
                if (dynamicUrl.Contains(s))
                {
                    hassuffix = true;
                    break;
                }
            }

            if (hassuffix)
            {
                if (!dynamicUrl.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!dynamicUrl.StartsWith("www", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dynamicUrl = "http://www." + dynamicUrl;
                    }
                    else
                    {
                        dynamicUrl = "http://" + dynamicUrl;
                    }
                }
            }
            else
            {
                // The text is encoded as a query value, so "cheap flights" becomes "q=cheap+flights"
                // and characters such as "&" or "#" stay part of the search.
                dynamicUrl = "http://www.google.com/search?q=" + System.Net.WebUtility.UrlEncode(dynamicUrl);
            }

            return dynamicUrl;
        }

        /// <summary>
        /// Picking the add tab turns that pick into a new empty page tab. Picking any other tab
        /// copies its browser's address into the box, selects the text and focuses the box.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(Object sender, EventArgs e)
        {
            Int32 selectedTabIndex = this.tabControl1.SelectedIndex;
            Boolean addTabSelected = false;

            if (selectedTabIndex > -1)
            {
                TabItem tabselected = (TabItem)tabControl1.Items.GetItemAt(selectedTabIndex);
                // The add tab is recognised by its Name, not by reference.
                if (tabselected.Name.Equals("addTab"))
                {
                    // Add a new tab page
                    if (!addTabSelected)
                    {
                        addTabSelected = true;
                        // The add tab is removed here and added back after the new tab, so it
                        // always stays the last item; bookmarks_Click relies on that when it takes
                        // the last item as the add tab.
                        tabControl1.Items.Remove(tabselected);

                        TabItem tab = new TabItem();
                        tab.Style = (Style)this.Resources["TabStyle"];
                        // The new tab takes the next number, whatever tabs were closed before. For
                        // example, after TabItem_1 was made and TabItem_0 closed, it becomes "TabItem_2".
                        tab.Name = "TabItem_" + (++this.lastTabNumber);
                        DockPanel tabheader = new DockPanel();

                        tabheader.Height = 25;
                        tabheader.HorizontalAlignment = HorizontalAlignment.Left;
                        tabheader.Name = "tabHeaderPanel";
                        tabheader.VerticalAlignment = VerticalAlignment.Top;
                        tabheader.Width = 150;
                        Label tablabel = new Label();
                        tablabel.Content = "New Tab";
                        tablabel.Height = 25;
                        tablabel.VerticalAlignment = VerticalAlignment.Center;
                        tablabel.HorizontalAlignment = HorizontalAlignment.Left;
                        tablabel.Name = "tabLabel";
                        tablabel.FontSize = 14;
                        tabheader.Children.Add(tablabel);

                        Button tabclosebtn = new Button();

                        // Uses the same number as the tab name, so that CloseButtonClick can find
                        // this tab by the number after '_'.
                        tabclosebtn.Name = "tabCloseButton_" + this.lastTabNumber;
                        tabclosebtn.Width = 20;
                        tabclosebtn.Height = 20;
                        tabclosebtn.Margin = new Thickness(0);
                        tabclosebtn.Padding = new Thickness(0);
                        tabclosebtn.VerticalAlignment = VerticalAlignment.Center;
                        tabclosebtn.HorizontalAlignment = HorizontalAlignment.Right;
                        Image tabcloseimg = new Image();

                        tabcloseimg.Height = 16;
                        tabcloseimg.VerticalAlignment = VerticalAlignment.Center;
                        tabcloseimg.HorizontalAlignment = HorizontalAlignment.Right;
                        tabcloseimg.Name = "tabCloseImage";
                        tabcloseimg.Stretch = Stretch.Fill;
                        tabcloseimg.Width = 16;
                        tabcloseimg.Margin = new Thickness(0);
                        tabcloseimg.Style = (Style)this.Resources["CloseImageStyle"];
                        tabclosebtn.Content = tabcloseimg;
                        tabclosebtn.Click += new System.Windows.RoutedEventHandler(this.CloseButtonClick);
                        tabheader.Children.Add(tabclosebtn);
                        tab.Header = tabheader;

                        //Create a Grid with a stretched DockPanel in it.
                        Grid grid = new Grid();
                        DockPanel dpanel = new DockPanel();

                        dpanel.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
                        dpanel.SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                        dpanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                        dpanel.VerticalAlignment = VerticalAlignment.Stretch;
                        // The DockPanel starts empty. gobtn_Click, urlbox_KeyDown or
                        // bookmarks_Click adds the browser host on the first navigation, and their
                        // Children.Count test is how they tell the two cases apart.
                        grid.Children.Add(dpanel);
                        tab.Content = grid;

                        tabControl1.Items.Add(tab);
                        tabControl1.Items.Add(this.addTab);
                        // Setting SelectedItem raises SelectionChanged again inside this handler.
                        // The nested call takes the else branch for the new tab, finds its empty
                        // DockPanel and clears the box.
                        tabControl1.SelectedItem = tab;
                        tabControl1.Focus();
                    }
                }
                else
                {
                    if (tabselected != null)
                    {
                        tabControl1.SelectedItem = tabselected;
                        List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabselected.Content);
                        foreach (Visual v in vlist)
                        {
                            if (v.GetType() == typeof(DockPanel))
                            {
                                DockPanel dpanel = (DockPanel)v;
                                if (dpanel.Children.Count > 0)
                                {
                                    WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                                    WebBrowser wb = (WebBrowser)wfh.Child;
                                    // A browser whose first page has not loaded yet has a null Url,
                                    // and then the address bar is left empty, as for a tab with no
                                    // browser.
                                    this.urlbox.Text = wb.Url == null ? "" : wb.Url.ToString();
                                    // Selecting all the text lets the next typed address replace
                                    // it completely.
                                    this.urlbox.SelectAll();
                                }
                                else
                                {
                                    this.urlbox.Text = "";
                                    this.urlbox.SelectAll();
                                }
                            }
                        }
                        this.urlbox.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the tab whose number appears in the button's name. For example,
        /// "tabCloseButton_3" parses to 3 and removes "TabItem_3". Int32.Parse throws if the text
        /// between the first and second '_' is not a number.
        /// </summary>
        void CloseButtonClick(Object sender, EventArgs e)
        {
            Button btnSender = (Button)sender;

            String btnName = btnSender.Name;
            String[] btnNameArray = btnName.Split('_');
            Int32 tabNumber = Int32.Parse(btnNameArray[1]);

            if (btnNameArray[0].Equals("tabCloseButton"))
            {
                foreach (TabItem tabitem in tabControl1.Items)
                {
                    if (tabitem.Name.Equals("TabItem_" + tabNumber))
                    {
                        // The add tab counts as an item. So with one page tab and the add tab,
                        // Count is 2 and the last page tab can still be closed.
                        if (tabControl1.Items.Count > 1)
                        {
                            // The selection moves to the tab before this one, by its position in
                            // Items, before the tab is removed. For the first tab this gives -1,
                            // which means no selection.
                            tabControl1.SelectedIndex = tabControl1.Items.IndexOf(tabitem) - 1;
                            tabControl1.Items.Remove(tabitem);

                            // Leaving the loop right after Remove keeps the foreach from going on
                            // over the changed Items collection, which would throw.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected tab's browser back one page when it has history, and shows its Url in
        /// the box. It also attaches webBrowser_DocumentCompleted, so that the box is set again
        /// when the page has finished loading.
        /// </summary>
        private void prevbtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabitem = (TabItem)tabControl1.SelectedItem;
            List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
            foreach (Visual v in vlist)
            {
                if (v.GetType() == typeof(DockPanel))
                {
                    DockPanel dpanel = (DockPanel)v;

                    if (dpanel.Children.Count > 0)
                    {
                        WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                        WebBrowser wb = (WebBrowser)wfh.Child;
                        // Without back history nothing navigates and the handler is not attached;
                        // only the box text is selected.
                        if (wb.CanGoBack)
                        {
                            wb.GoBack();
                            // GoBack starts the navigation without waiting for it, so the Url read
                            // here can still be the previous address until DocumentCompleted
                            // corrects the box.
                            this.urlbox.Text = wb.Url.ToString();
                            // The handler is taken off before it is added, so however many clicks
                            // there are, it runs once per page load.
                            wb.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
                            wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
                        }
                        this.urlbox.SelectAll();
                    }
                    else
                    {
                        this.urlbox.SelectAll();
                    }
                }
            }
            this.urlbox.Focus();
        }

        /// <summary>
        /// Works like prevbtn_Click going forward, but it does not set the box itself. The box is
        /// set by webBrowser_DocumentCompleted, which is attached here even when there is no
        /// forward history.
        /// </summary>
        private void nextbtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabitem = (TabItem)tabControl1.SelectedItem;
            List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
            foreach (Visual v in vlist)
            {
                if (v.GetType() == typeof(DockPanel))
                {
                    DockPanel dpanel = (DockPanel)v;

                    if (dpanel.Children.Count > 0)
                    {
                        WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                        WebBrowser wb = (WebBrowser)wfh.Child;
                        if (wb.CanGoForward)
                        {
                            wb.GoForward();
                        }
                        this.urlbox.SelectAll();
                        wb.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
                        wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
                    }
                    else
                    {
                        this.urlbox.SelectAll();
                    }
                }

            }
            this.urlbox.Focus();
        }

        /// <summary>
        /// Reloads the selected tab's page. A tab that has no browser yet only gets its box text
        /// selected.
        /// </summary>
        private void refreshbtn_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabitem = (TabItem)tabControl1.SelectedItem;
            List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tabitem.Content);
            foreach (Visual v in vlist)
            {
                if (v.GetType() == typeof(DockPanel))
                {
                    DockPanel dpanel = (DockPanel)v;

                    if (dpanel.Children.Count > 0)
                    {
                        WindowsFormsHost wfh = (WindowsFormsHost)dpanel.Children[0];
                        WebBrowser wb = (WebBrowser)wfh.Child;
                        wb.Refresh();
                        this.urlbox.SelectAll();
                    }
                    else
                    {
                        this.urlbox.SelectAll();
                    }
                }
            }
            this.urlbox.Focus();
        }

        /// <summary>
        /// Stores one bookmark through SQLiteDatabase.Insert. It returns true only when both values
        /// are non-empty and the insert does not throw.
        /// </summary>
        private Boolean createBookmark(String Name, String Url)
        {
            SQLiteDatabase db = new SQLiteDatabase();
            // The keys match the Name and Url columns that create_Bookmarks and bookmarks_Click
            // read back.
            Dictionary<String, String> data = new Dictionary<String, String>();

            data.Add("Name", Name);
            data.Add("Url", Url);

            try
            {
                // An empty name or URL skips the insert, and popupsubmit_Click then adds no menu item.
                if (!String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Url))
                {
                    db.Insert("bookmarks", data);
                    return true;
                }
            }
            catch (Exception fail)
            {
                // Only exceptions from Insert reach this point; empty fields return false without
                // any message.
                MessageBox.Show(fail.Message);
            }
            return false;
        }

        private void bookmarkbtn_Click(object sender, RoutedEventArgs e)
        {
            String formatname = this.urlbox.Text.Replace("http://", "");
            formatname = formatname.Replace("https://", "");
            formatname = formatname.Replace("www.", "");
            // Each Replace removes every occurrence, not just a leading one, so ".com" is also
            // taken out of the middle of a name.
            formatname = formatname.Replace(".com", "");
            Int32 firstslash = formatname.IndexOf("/");
            // A name with no slash, or with a slash at index 0, is kept whole.
            if (firstslash > 0)
            {
                formatname = formatname.Substring(0, firstslash);
            }
            this.bName.Text = formatname;
            this.bUrl.Text = this.urlbox.Text;
            // The popup stays open until popupsubmit_Click or popupcancel_Click closes it.
            this.Popup1.IsOpen = true;
        }

        /// <summary>
        /// Saves the popup's name and address, adds a menu entry when the save worked, and then
        /// clears the fields and closes the popup either way.
        /// </summary>
        private void popupsubmit_Click(object sender, RoutedEventArgs e)
        {

            // The menu item is added only when the bookmark was stored.
            if (this.createBookmark(this.bName.Text, this.bUrl.Text))
            {
                MenuItem mi = new MenuItem();
                mi.Header = this.bName.Text;
                // The Tag holds the name that bookmarks_Click matches against the database rows,
                // as stored, like create_Bookmarks.
                mi.Tag = this.bName.Text;
                mi.Click += new System.Windows.RoutedEventHandler(this.bookmarks_Click);
                // Bookmark entries go under the first item of booksmarksmenu, the same item that
                // create_Bookmarks fills at startup.
                MenuItem booksmenu = (MenuItem)booksmarksmenu.Items.GetItemAt(0);
                booksmenu.Items.Add(mi);
            }

            this.bName.Text = "";
            this.bUrl.Text = "";
            this.Popup1.IsOpen = false;
        }

        /// <summary>
        /// Fills the bookmarks submenu with one item per row of the bookmarks table. Each item's
        /// Tag is its stored name, which bookmarks_Click uses to find the row.
        /// </summary>
        private void create_Bookmarks()
        {
            MenuItem mi = (MenuItem)booksmarksmenu.Items.GetItemAt(0);

            try
            {
                SQLiteDatabase db = new SQLiteDatabase();
                // Each column is aliased to its own name, so the rows are read as row["Name"] and
                // row["Url"].
                String sql = "select Name \"Name\", Url \"Url\"";
                sql += "from bookmarks;";
                DataTable data = db.GetDataTable(sql);
                foreach (DataRow row in data.Rows)
                {
                    MenuItem i = new MenuItem();
                    i.Header = row["Name"].ToString();
                    // The Tag is the name as stored, which bookmarks_Click matches against the rows.
                    i.Tag = row["Name"].ToString();
                    i.Click += new System.Windows.RoutedEventHandler(this.bookmarks_Click);
                    mi.Items.Add(i);
                }
            }
            catch (Exception fail)
            {
                // Any failure shows a single message, including one partway through the rows, and
                // the items added before it stay in the menu.
                String output = "The following error has occurred:\n\n";
                output = output + fail.Message + "\n\n";
                MessageBox.Show(output);
                // A window closed in its constructor cannot be shown, so the close waits until
                // the start has shown it.
                this.Dispatcher.BeginInvoke(new Action(this.Close));
            }

        }

        /// <summary>
        /// Opens a clicked bookmark in a new tab. It reads every bookmark row again, and for each
        /// row whose Name equals the item's Tag it builds a tab as tabControl1_SelectedIndexChanged
        /// does and navigates it to that row's Url. Two rows stored under the same name open two
        /// tabs.
        /// </summary>
        private void bookmarks_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = e.Source as MenuItem;

            try
            {
                SQLiteDatabase db = new SQLiteDatabase();
                String sql = "select Name \"Name\", Url \"Url\"";
                sql += "from bookmarks;";
                DataTable data = db.GetDataTable(sql);
                foreach (DataRow row in data.Rows)
                {
                    // Equals(object) compares the stored name with the string in Tag exactly, case
                    // included.
                    if (row["Name"].ToString().Equals(m.Tag))
                    {
                        Int32 currentTabCount = this.tabControl1.Items.Count;
                        // The last item is taken to be the add tab, which the other tab-creating
                        // code keeps at the end. It is removed here and added back after the new
                        // tab.
                        TabItem addTab = (TabItem)tabControl1.Items.GetItemAt(currentTabCount - 1);
                        this.tabControl1.Items.Remove(addTab);

                        TabItem tab = new TabItem();
                        tab.Style = (Style)this.Resources["TabStyle"];
                        tab.Name = "TabItem_" + (++this.lastTabNumber);
                        DockPanel tabheader = new DockPanel();

                        tabheader.Height = 25;
                        tabheader.HorizontalAlignment = HorizontalAlignment.Left;
                        tabheader.Name = "tabHeaderPanel";
                        tabheader.VerticalAlignment = VerticalAlignment.Top;
                        tabheader.Width = 150;
                        Label tablabel = new Label();
                        tablabel.Content = "New Tab";
                        tablabel.Height = 25;
                        tablabel.VerticalAlignment = VerticalAlignment.Center;
                        tablabel.HorizontalAlignment = HorizontalAlignment.Left;
                        tablabel.Name = "tabLabel";
                        tablabel.FontSize = 14;
                        tabheader.Children.Add(tablabel);

                        Button tabclosebtn = new Button();

                        tabclosebtn.Name = "tabCloseButton_" + this.lastTabNumber;
                        tabclosebtn.Width = 20;
                        tabclosebtn.Height = 20;
                        tabclosebtn.Margin = new Thickness(0);
                        tabclosebtn.Padding = new Thickness(0);
                        tabclosebtn.VerticalAlignment = VerticalAlignment.Center;
                        tabclosebtn.HorizontalAlignment = HorizontalAlignment.Right;
                        Image tabcloseimg = new Image();

                        tabcloseimg.Height = 16;
                        tabcloseimg.VerticalAlignment = VerticalAlignment.Center;
                        tabcloseimg.HorizontalAlignment = HorizontalAlignment.Right;
                        tabcloseimg.Name = "tabCloseImage";
                        tabcloseimg.Stretch = Stretch.Fill;
                        tabcloseimg.Width = 16;
                        tabcloseimg.Margin = new Thickness(0);
                        tabcloseimg.Style = (Style)this.Resources["CloseImageStyle"];
                        tabclosebtn.Content = tabcloseimg;
                        tabclosebtn.Click += new System.Windows.RoutedEventHandler(this.CloseButtonClick);
                        tabheader.Children.Add(tabclosebtn);
                        tab.Header = tabheader;

                        //Create a Grid with a stretched DockPanel in it.
                        Grid grid = new Grid();
                        DockPanel dpanel = new DockPanel();

                        dpanel.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
                        dpanel.SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                        dpanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                        dpanel.VerticalAlignment = VerticalAlignment.Stretch;
                        grid.Children.Add(dpanel);
                        tab.Content = grid;

                        this.tabControl1.Items.Add(tab);
                        this.tabControl1.Items.Add(this.addTab);
                        // Selecting the tab raises SelectionChanged, whose handler clears the box
                        // because the new DockPanel is still empty. The box is then set to the
                        // bookmark's Url below.
                        this.tabControl1.SelectedItem = tab;
                        this.tabControl1.Focus();

                        List<Visual> vlist = VisualTreeEnumHelper.GetAllControls((Visual)tab.Content);
                        foreach (Visual v in vlist)
                        {
                            if (v.GetType() == typeof(DockPanel))
                            {
                                DockPanel dpanel2 = (DockPanel)v;

                                // The panel was just created empty, so the else branch runs. It
                                // adds the browser and navigates to the row's stored Url without
                                // passing it through getURL.
                                if (dpanel2.Children.Count > 0)
                                {
                                    WindowsFormsHost wfh = (WindowsFormsHost)dpanel2.Children[0];
                                    WebBrowser wb = (WebBrowser)wfh.Child;
                                    String url = this.getURL();
                                    this.urlbox.Text = url;
                                    wb.Navigate(url);
                                }
                                else
                                {
                                    WindowsFormsHost frmhosting = new WindowsFormsHost();
                                    WebBrowser wb = new WebBrowser();
                                    wb.ScriptErrorsSuppressed = true;
                                    wb.DocumentTitleChanged += new EventHandler(webBrowser_DocumentTitleChanged);
                                    frmhosting.Child = wb;
                                    dpanel2.Children.Add(frmhosting);
                                    String url = row["Url"].ToString();
                                    this.urlbox.Text = url;
                                    wb.Navigate(url);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception fail)
            {
                String output = "The following error has occurred:\n\n";
                output = output + fail.Message + "\n\n";
                MessageBox.Show(output);
                // The window is closed directly here, unlike in create_Bookmarks, because a click
                // means the window is already shown.
                this.Close();
            }
        }

        /// <summary>
        /// Closes the popup and clears both fields without saving anything.
        /// </summary>
        private void popupcancel_Click(object sender, RoutedEventArgs e)
        {
            this.bName.Text = "";
            this.bUrl.Text = "";
            this.Popup1.IsOpen = false;
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {

        }

        private void about_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
