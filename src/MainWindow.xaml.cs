/*
 * Runs a login-gated panel that edits one location's pricing options, notices, users and locations
 * through PaneService, and previews up to six currency prices computed from ExchangeRates. The
 * constructor starts a half-second timer that blurs the main grid and shows the login grid until
 * the static user is set. Btn_login_Click sets that user, loads the location's options into the
 * edit fields, and starts a five-second timer that calls RefreshIt. The static fields user, loc
 * and notices are shared by all handlers. An admin picks a location in cmb_locs, which fills the
 * same fields, and Button_Click saves the fields back.
 */
using DevExpress.Xpf.Grid;
using SelraNex.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SelraNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signed-in user, null until Login succeeds; the CheckLogin timer watches it. Its KeyName
        /// is the location key passed to every PaneService call, and an admin's location pick
        /// overwrites it.
        /// </summary>
        public static User user;
        /// <summary>
        /// Options of the location currently loaded; RefreshIt reads BaseCode, HasAlis and HasSatis
        /// from it, and txt_locha_TextChanged writes the two offsets.
        /// </summary>
        public static Location loc;
        private static readonly Regex _regex = new Regex("[^0-9,-]+"); //regex that matches disallowed text
        /// <summary>
        /// Digits only, for the refresh interval field, so no sign or separator can be typed there.
        /// </summary>
        private static readonly Regex _regex2 = new Regex("[^0-9]+"); //regex that matches disallowed text
        /// <summary>
        /// Notices kept in memory: Button_Click_2 appends each notice it sends and Button_Click_1
        /// filters this list by day.
        /// </summary>
        public static List<Notice> notices;
        /// <summary>
        /// Set true once the constructor finishes without throwing, and again by Button_Click_4.
        /// </summary>
        public static bool local = false;
        public MainWindow()
        {
            // Any exception from building the window or starting the login timer is shown with its
            // stack trace; local then stays false.
            try
            {
                InitializeComponent();
                // Must run after InitializeComponent, because its timer writes grid_Login and
                // grid_Main.
                CheckLogin();
                local = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace + "\n\n" + ex.InnerException + "\n\n" + ex.HelpLink);
            }

        }
        private void Btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty fields stop here after errorControl has shaken the first empty one, and
                // the button stays enabled.
                if (!errorControl())
                {
                    return;
                }
                // Disabled before the service call; only the catch below enables it again.
                btn_login.IsEnabled = false;
                // A non-null result means success; storing it in the static user is what lets the
                // CheckLogin timer hide the login grid within half a second.
                user = PaneService.Login(txt_User.Text, txt_Pass.Text);
                if (user != null)
                {
                    cmb_locs.Visibility = user.isAdmin ? Visibility.Visible : Visibility.Collapsed;
                    userTab.Visibility = user.isAdmin ? Visibility.Visible : Visibility.Collapsed;
                    locTab.Visibility = user.isAdmin ? Visibility.Visible : Visibility.Collapsed;

                    // Set up before RefreshPane starts the timer whose ticks read ExchangeRates.
                    ExchangeRates.Setup();
                    // Each call starts another independent five-second timer.
                    RefreshPane();
                    if (user.isAdmin)
                    {
                        selraNexWindow.ResizeMode = ResizeMode.CanResize;
                        cmb_locs.ItemsSource = PaneService.GetLocations();
                        // Selecting index 0 raises Cmb_locs_SelectionChanged, which loads the
                        // first location into the same fields the non-admin branch fills by hand.
                        cmb_locs.SelectedIndex = 0;

                    }
                    else
                    {
                        loc = PaneService.GetOptions(user.KeyName);
                        // Picks the ComboBoxItem whose text equals BaseCode; with no match the
                        // selection is null.
                        txt_locbase.SelectedItem = txt_locbase.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content?.ToString() == loc.BaseCode);
                        txt_locdist.Text = loc.District;
                        txt_locexpl.Text = loc.Explanation;
                        // Offsets are written with the "tr" culture, so 0.05 shows as "0,05", the
                        // same form Button_Click and RefreshIt parse back.
                        txt_locha.Text = loc.HasAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                        txt_lochs.Text = loc.HasSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                        txt_locname.Text = loc.Name;
                        txt_locprov.Text = loc.Providence;
                        txt_locrefresh.Text = loc.RefreshTimer.ToString();
                        usd_fixbuy.Text = loc.UsdAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                        usd_fixsell.Text = loc.UsdSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                        eur_fixbuy.Text = loc.EurAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                        eur_fixsell.Text = loc.EurSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                        // The grid is bound to the location's own Currencies list, so grid edits
                        // change that list, which RefreshIt reads and Button_Click saves.
                        datagrid_currs.ItemsSource = loc.Currencies;
                    }
                }
                else
                {
                    // Login returned null, so both fields are shaken.
                    tilt(txt_User);
                    tilt(txt_Pass);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "/" + ex.StackTrace);
                btn_login.IsEnabled = true;
            }

        }
        /// <summary>
        /// Returns true only when both fields are non-empty; the user-name field is checked first,
        /// so when both are empty only it is shaken.
        /// </summary>
        private bool errorControl()
        {
            bool returner = false;
            if (txt_User.Text != "")
            {
                if (txt_Pass.Text != "")
                {
                    returner = true;
                }
                else tilt(txt_Pass);
            }
            else tilt(txt_User);
            return returner;
        }
        /// <summary>
        /// Shakes a control sideways with three chained animations of 25, 50 and 25 ms. The X
        /// offset starts at the control's left margin: with Margin.Left 20 it runs 20 to 45, then
        /// 45 to -5, then -5 to 10, and stays at 10.
        /// </summary>
        public void tilt(Control control)
        {

            double old_x = control.Margin.Left;
            TranslateTransform trans = new TranslateTransform();
            // A fresh transform replaces any earlier one, so each shake starts from its own
            // TranslateTransform.
            control.RenderTransform = trans;

            DoubleAnimation anim1 = new DoubleAnimation(old_x, old_x + 25, TimeSpan.FromMilliseconds(25));
            anim1.Completed += delegate (object s, EventArgs e)
            {
                DoubleAnimation anim2 = new DoubleAnimation(old_x + 25, old_x - 25, TimeSpan.FromMilliseconds(50));
                anim2.Completed += delegate (object s1, EventArgs e1)
                {
                    DoubleAnimation anim3 = new DoubleAnimation(old_x - 25, old_x - 10, TimeSpan.FromMilliseconds(25));
                    trans.BeginAnimation(TranslateTransform.XProperty, anim3);
                };
                trans.BeginAnimation(TranslateTransform.XProperty, anim2);

            };
            trans.BeginAnimation(TranslateTransform.XProperty, anim1);

        }
        /// <summary>
        /// Polls user every 500 ms. While it is null, the login grid shows and the main grid is
        /// blurred. Once it is set, the login grid is hidden and the timer drops to a five-minute
        /// check, which restores the login view if user becomes null again.
        /// </summary>
        private void CheckLogin()
        {
            DispatcherTimer refresher = new DispatcherTimer();
            refresher.Interval = new TimeSpan(0, 0, 0, 0, 500);
            refresher.Tick += delegate (object s1, EventArgs e1)
            {
                if (user != null)
                {
                    grid_Login.Visibility = Visibility.Collapsed;
                    grid_Main.Effect = null;
                    refresher.Interval = new TimeSpan(0, 0, 5, 0, 0);
                    // Stop then Start makes the new five-minute interval count from now instead of
                    // from the last tick.
                    refresher.Stop();
                    refresher.Start();
                }
                else
                {
                    grid_Login.Visibility = Visibility.Visible;
                    
                    // Logged out, a new blur effect is built and assigned on every half-second
                    // tick.
                    BlurEffect effect = new BlurEffect();
                    effect.Radius = 7;
                    effect.KernelType = KernelType.Box;
                    effect.RenderingBias = RenderingBias.Performance;
                    grid_Main.Effect = effect;
                }
            };
            refresher.Start();
        }
        /// <summary>
        /// The timer is held only by its closure, so nothing here can stop it, and each call adds
        /// one more.
        /// </summary>
        public void RefreshPane()
        {
            DispatcherTimer refresher = new DispatcherTimer();
            refresher.Interval = new TimeSpan(0, 0, 0, 5, 0);//her 5 sn senkron
            refresher.Tick += delegate (object s1, EventArgs e1)
            {
                RefreshIt();
            };
            refresher.Start();
        }
        private void Cmb_locs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing the picker's ItemsSource (Button_Click_5) clears the selection; nothing is
            // loaded then.
            if (cmb_locs.SelectedItem == null) return;
            // The picker holds Location items, and overwriting user.KeyName makes every later
            // save, notice and user call target the chosen location.
            user.KeyName = (cmb_locs.SelectedItem as Location).KeyName;
            if (user.KeyName == "TKSO")
            {
                // Choosing TKSO switches to TKSP, which re-enters this handler and loads TKSP. With
                // no TKSP entry the selection becomes null and nothing is loaded.
                cmb_locs.SelectedItem = (cmb_locs.ItemsSource as List<Location>).FirstOrDefault(x => x.KeyName== "TKSP");
            }
            else
            {
                // Same loading as the non-admin branch of the login handler, for the picked
                // location.
                loc = PaneService.GetOptions(user.KeyName);
                txt_locbase.SelectedItem = txt_locbase.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content?.ToString() == loc.BaseCode);
                txt_locdist.Text = loc.District;
                txt_locexpl.Text = loc.Explanation;
                txt_locha.Text = loc.HasAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                txt_lochs.Text = loc.HasSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                txt_locname.Text = loc.Name;
                txt_locprov.Text = loc.Providence;
                txt_locrefresh.Text = loc.RefreshTimer.ToString();
                usd_fixbuy.Text = loc.UsdAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                usd_fixsell.Text = loc.UsdSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                eur_fixbuy.Text = loc.EurAlis.ToString(CultureInfo.GetCultureInfo("tr"));
                eur_fixsell.Text = loc.EurSatis.ToString(CultureInfo.GetCultureInfo("tr"));
                datagrid_currs.ItemsSource = loc.Currencies;
                // The users tab's grid is reloaded only while it is showing.
                if (userTab.IsSelected)
                {
                    usersGrid.ItemsSource = PaneService.GetUsers(user.KeyName);
                    usersGrid.RefreshData();
                }
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T whose Name equals
        /// childName, or the first T of any name when childName is null or empty. A T whose name
        /// does not match is not searched further down. Returns null when nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {

            if (parent == null) return null;

            T foundChild = null;

            // Only the visual tree is walked; RefreshIt skips any slot whose labels come back
            // null.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child.
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = childType;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = childType;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Builds a new Location from the edit fields under the current user.KeyName and shows the
        /// string SaveLocation returns; any parse or null error is shown by the catch instead.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Location newloc = new Location();
                newloc.KeyName = user.KeyName;
                // A selected item with null Content is saved as an empty base code.
                newloc.BaseCode = (txt_locbase.SelectedItem as ComboBoxItem).Content?.ToString()??"";
                newloc.District = txt_locdist.Text;
                newloc.Explanation = txt_locexpl.Text;
                // Under "tr" a '.' is a group separator, so "1.5" parses as 15. Text that does not parse
                // is shown by the catch below.
                newloc.HasAlis = Convert.ToDouble(txt_locha.Text == "" ? "0" : txt_locha.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.HasSatis = Convert.ToDouble(txt_lochs.Text == "" ? "0" : txt_lochs.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.UsdAlis = Convert.ToDouble(usd_fixbuy.Text == "" ? "0" : usd_fixbuy.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.UsdSatis = Convert.ToDouble(usd_fixsell.Text == "" ? "0" : usd_fixsell.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.EurAlis = Convert.ToDouble(eur_fixbuy.Text == "" ? "0" : eur_fixbuy.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.EurSatis = Convert.ToDouble(eur_fixsell.Text == "" ? "0" : eur_fixsell.Text, CultureInfo.GetCultureInfo("tr"));
                newloc.Name = txt_locname.Text;
                newloc.Providence = txt_locprov.Text;
                // An empty field saves 60000; the digits-only filter keeps a sign or separator out
                // of this text.
                newloc.RefreshTimer = Convert.ToInt32(txt_locrefresh.Text == "" ? "60000" : txt_locrefresh.Text);
                // This is the same list object the grid edits, so grid changes are included.
                newloc.Currencies = datagrid_currs.ItemsSource as List<Currency>;
                MessageBox.Show(PaneService.SaveLocation(newloc));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "/" + ex.StackTrace);
            }


        }
        /// <summary>
        /// True when the text has no disallowed character; empty text counts as allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }
        private static bool IsTextAllowed2(string text)
        {
            return !_regex2.IsMatch(text);
        }
        private void Txt_locha_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed characters before they reach the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void Txt_locrefresh_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed2(e.Text);
        }


        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the focused row without asking, but not while a cell is being edited,
            // so Delete inside an editor still edits the text.
            if (e.Key == Key.Delete && !curTable.IsEditing) curTable.DeleteRow(curTable.FocusedRowHandle);
        }

        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The menu delete asks for a yes/no confirmation first.
            if (MessageBox.Show("Kayıt Silinsinmi?", "Sil!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                curTable.DeleteRow(curTable.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Lists the notices whose date falls on the picked day by comparing "dd-MM-yyyy" strings,
        /// so the time is ignored: a notice stamped 14:00 matches a picker value of midnight on the
        /// same day.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DateTime sdate = notice_date.DateTime;
            if (notices == null)
            {
                notices = new List<Notice>();

            }
            List<Notice> newlist = notices.FindAll(x => x.date.ToString("dd-MM-yyyy") == sdate.ToString("dd-MM-yyyy"));
            if (newlist == null)
            {
                newlist = new List<Notice>();
            }
            noticegrid.ItemsSource = newlist;
        }

        /// <summary>
        /// Gathers every validation message into one dialog before anything is sent, then builds
        /// the notice.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            string err = "";
            if (notice_date_start.Text == "")
            {
                err += "Başlangıç Tarihi Belirleyin!\n";
            }
            if (notice_date_end.Text == "")
            {
                err += "Bitiş Tarihi Belirleyin!\n";
            }
            if (notice_time.Text == "")
            {
                err += "Duyuru Gösterim Süresini Belirleyin!\n";
            }
            if (notice_text.Text == "")
            {
                err += "Duyuru Girin!\n";
            }
            DateTime mindate = notice_date_start.DateTime;
            // The end is moved to 23:59 of the end day: a midnight end value plus one day minus
            // one minute. A start and end on the same day therefore pass, since 00:00 is before
            // 23:59.
            DateTime maxdate = notice_date_end.DateTime.AddDays(1).AddMinutes(-1);
            if (mindate >= maxdate)
            {
                err += "Başlangıç Tarihi Bitiş Tarihinden Büyük/Eşit Olamaz!\n";
            }
            if (err != "")
            {
                MessageBox.Show(err);
                return;
            }
            Notice newnot = new Notice();
            newnot.data = notice_text.Text;
            newnot.date = mindate;
            newnot.maxtime = maxdate;
            // The display time comes from the numeric field's value.
            newnot.time = Convert.ToInt32(notice_time.Value);
            try
            {
                MessageBox.Show(PaneService.AddNotice(user.KeyName, newnot));
                if (MainWindow.notices == null)
                {
                    MainWindow.notices = new List<Notice>();
                }
                // The notice is kept locally only after AddNotice returns without throwing.
                MainWindow.notices.Add(newnot);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "/" + ex.StackTrace);
            }
        }


        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, so only a change of the
            // tab control itself reloads a tab.
            if (e.Source is TabControl)
            {
                if (userTab.IsSelected)
                {
                    usersGrid.ItemsSource = PaneService.GetUsers(user.KeyName);
                    // Highlights a LastPayDay on or before one year before the moment the tab is
                    // selected in dark red with white text, and shades whole rows whose isActive
                    // is false.
                    UsersTable.FormatConditions.Add(new FormatCondition() { FieldName = "LastPayDay", ValueRule = DevExpress.Xpf.Core.ConditionalFormatting.ConditionRule.LessOrEqual, Value1 = DateTime.Now.AddYears(-1), Format = new DevExpress.Xpf.Core.ConditionalFormatting.Format() { Background = Brushes.DarkRed, Foreground = Brushes.White } });
                    UsersTable.FormatConditions.Add(new FormatCondition() { FieldName = "isActive", PredefinedFormatName = "LightRedFillWithDarkRedText", ApplyToRow = true, ValueRule = DevExpress.Xpf.Core.ConditionalFormatting.ConditionRule.Equal, Value1 = false });

                }
                if (locTab.IsSelected)
                {
                    LocationsGrid.ItemsSource = PaneService.GetLocations();
                }
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            List<FPUser> users = usersGrid.ItemsSource as List<FPUser>;
            try
            {
                // The whole grid list is sent, then reloaded so the grid shows what the service
                // returns.
                MessageBox.Show(PaneService.SaveUsers(user.KeyName, users));
                usersGrid.ItemsSource = PaneService.GetUsers(user.KeyName);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " / " + ex.StackTrace);
            }
        }

        private void UsersTable_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // New rows start with both dates set to now, so the one-year LastPayDay highlight does
            // not mark them.
            usersGrid.SetCellValue(e.RowHandle, "RegisterDate", DateTime.Now);
            usersGrid.SetCellValue(e.RowHandle, "LastPayDay", DateTime.Now);
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            local = true;
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            List<Location> locs = LocationsGrid.ItemsSource as List<Location>;
            try
            {
                // After saving, one freshly loaded list is bound to both the locations grid and
                // the admin picker.
                MessageBox.Show(PaneService.SaveLocations(locs));
                List<Location> locs2 = PaneService.GetLocations();
                LocationsGrid.ItemsSource = locs2;
                cmb_locs.ItemsSource = locs2;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " / " + ex.StackTrace);
            }
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            usersGrid.ItemsSource = PaneService.GetUsers(user.KeyName);
            usersGrid.RefreshData();
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            // Exports the users grid as UserList.xlsx in the current user's Desktop folder.
            UsersTable.ExportToXlsx(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/UserList.xlsx");
            MessageBox.Show("Exported To Desktop");
        }

        private void UsersTable_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            usersGrid.RefreshData();
        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            // Runs the same refresh a timer tick does, without waiting for it.
            RefreshIt();
        }

        /// <summary>
        /// Changes only the in-memory loc; nothing is stored until Button_Click builds a Location
        /// from the fields.
        /// </summary>
        private void txt_locha_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Both offsets are pushed into loc so the next preview refresh uses them. A partial
            // entry such as a lone '-' or ',' does not parse; loc keeps its last value until it does.
            try
            {
                loc.HasAlis = Convert.ToDouble(txt_locha.Text == "" ? "0" : txt_locha.Text, CultureInfo.GetCultureInfo("tr"));
                loc.HasSatis = Convert.ToDouble(txt_lochs.Text == "" ? "0" : txt_lochs.Text, CultureInfo.GetCultureInfo("tr"));
            }
            catch (FormatException)
            {

            }
        }
        /// <summary>
        /// Fills the four EUR and USD boxes with live rate plus margin, then up to six label rows
        /// with per-currency prices. It returns at once when the currency grid has no list or an
        /// empty one.
        /// </summary>
        public void RefreshIt()
        {
            if (datagrid_currs.ItemsSource == null || (datagrid_currs.ItemsSource as List<Currency>).Count < 1)
            {
                return;
            }
            // The margin text is parsed as Turkish, where ',' is the decimal separator. For
            // example, 35.1234 + "0,05" gives 35.1734, rounded and shown with four decimals.
            // A partial margin such as a lone '-' does not parse; these four keep their last values
            // until it does.
            try
            {
                // The live rate is converted with the current culture, the margin with "tr".
                eur_al.Text = (Math.Round(Convert.ToDouble(ExchangeRates.EURTRY.alis) + Convert.ToDouble(eur_fixbuy.Text == "" ? "0" : eur_fixbuy.Text, CultureInfo.GetCultureInfo("tr")), 4)).ToString("N4");
                eur_sat.Text = (Math.Round(Convert.ToDouble(ExchangeRates.EURTRY.satis) + Convert.ToDouble(eur_fixsell.Text == "" ? "0" : eur_fixsell.Text, CultureInfo.GetCultureInfo("tr")), 4)).ToString("N4");
                usd_al.Text = (Math.Round(Convert.ToDouble(ExchangeRates.USDTRY.alis) + Convert.ToDouble(usd_fixbuy.Text == "" ? "0" : usd_fixbuy.Text, CultureInfo.GetCultureInfo("tr")), 4)).ToString("N4");
                usd_sat.Text = (Math.Round(Convert.ToDouble(ExchangeRates.USDTRY.satis) + Convert.ToDouble(usd_fixsell.Text == "" ? "0" : usd_fixsell.Text, CultureInfo.GetCultureInfo("tr")), 4)).ToString("N4");
            }
            catch (FormatException)
            {

            }
            // Sorts a copy by Line, so the grid keeps its own order while the labels follow Line.
            List<Currency> currencies = (datagrid_currs.ItemsSource as List<Currency>).OrderBy(x => x.Line).ToList();
            // Six fixed slots of labels named lbl_Name1..6, lbl_Buy1..6 and lbl_Sell1..6;
            // currencies after the sixth are not shown.
            for (int i = 0; i < 6; i++)
            {
                Label lbl_name = FindChild<Label>(this, "lbl_Name" + (i + 1).ToString());
                Label lbl_buy = FindChild<Label>(this, "lbl_Buy" + (i + 1).ToString());
                Label lbl_sell = FindChild<Label>(this, "lbl_Sell" + (i + 1).ToString());
                if (lbl_name == null || lbl_buy == null || lbl_sell == null) continue;
                // Slots past the list's end are hidden, and Hidden keeps their layout space.
                if (i >= currencies.Count)
                {
                    lbl_name.Visibility = Visibility.Hidden;
                    lbl_buy.Visibility = Visibility.Hidden;
                    lbl_sell.Visibility = Visibility.Hidden;
                    continue;
                }
                else
                {
                    lbl_name.Visibility = Visibility.Visible;
                    lbl_buy.Visibility = Visibility.Visible;
                    lbl_sell.Visibility = Visibility.Visible;
                }

                Currency currency = currencies[i];
                lbl_name.Content = currency.Name;
                // The base rate for the location's BaseCode is fetched again for each row.
                ExCurrency exc = ExchangeRates.GetEx(loc.BaseCode);
                double aliss = Convert.ToDouble(exc.alis);
                double satiss = Convert.ToDouble(exc.satis);
                // FixedHas adds the location offsets to the base rates before any multiplier.
                if (currency.FixedHas)
                {
                    aliss += loc.HasAlis;
                    satiss += loc.HasSatis;
                }
                // With UseTl the sell price is the buy price plus SatisMilyem as an amount: base
                // 2000, AlisMilyem 0.9, SatisMilyem 5 give buy 1800 and sell 1805. Otherwise both
                // sides are multiplied.
                if (currency.UseTl)//if use always TL is true
                {
                    aliss *= currency.AlisMilyem;
                    satiss = aliss + currency.SatisMilyem;
                }
                else
                {
                    aliss *= currency.AlisMilyem;
                    satiss *= currency.SatisMilyem;
                }
                // A currency that is not automatic shows its two milyem values directly as prices,
                // dropping the calculation above.
                if (!currency.isAuto)
                {
                    aliss = currency.AlisMilyem;
                    satiss = currency.SatisMilyem;
                }
                // Digits come from the currency's rounding fields and must be 0 to 15, or
                // Math.Round throws. Midpoints round to even, so 1.125 at 2 digits gives 1.12.
                double milyemsell = Math.Round(satiss, currency.SatisYuvarla);
                double milyembuy = Math.Round(aliss, currency.AlisYuvarla);
                // Printed with the current culture and no fixed decimals, so 1805.50 shows as
                // 1805.5.
                lbl_sell.Content = milyemsell.ToString();
                lbl_buy.Content = milyembuy.ToString();
            }
        }
    }
}
