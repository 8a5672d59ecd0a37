/*
 * Page for writing a new diary entry or editing an existing one, saved through DataAccess. Loaded
 * puts the page into edit mode when the query string carries a type key, and fills the fields from
 * the stored entry. Save_Click then either updates that entry under its ID or adds a new one with
 * a fresh Guid. Typed text is kept in the app-wide PhoneApplicationService state when the page is
 * left and put back on return. Every exit path clears that state and the fields before GoBack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;

namespace MoodDiary
{
    public partial class AddDiary : PhoneApplicationPage
    {
        private DataAccess dataAccess = new DataAccess();
        /// <summary>
        /// Becomes "edit" once Loaded has read an entry, and Save_Click branches on it; empty means
        /// a new entry.
        /// </summary>
        private string type=string.Empty;
        private string strID = string.Empty;
        public AddDiary()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the presence of the "type" key is checked, not its value. In that case "ID"
            // must also be present and must parse as a Guid, or this throws. The entry is read
            // once: Loaded fires again on return from the date picker's page, and must not
            // overwrite what was typed or picked since.
            if (type != "edit" && this.NavigationContext.QueryString.ContainsKey("type")) {
                type = "edit";
                strID = this.NavigationContext.QueryString["ID"];
                // GetByID returns a Diary with default values when no entry matches, so an unknown
                // ID gives blank fields rather than an error.
                MoodDiary.Entity.Diary diary = dataAccess.GetByID(Guid.Parse(strID));
                dpDateTime.Value = diary.DateTime;
                txtWeather.Text = diary.Weather;
                txtContent.Text = diary.Content;
                txtMood.Text = diary.Mood;
                txtContent.Focus();
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            if (type == "edit")
            {
                // Keeps the original ID so UpdateDiary replaces the stored entry; empty boxes are
                // saved empty here, unlike in the new-entry branch.
                MoodDiary.Entity.Diary diary = new MoodDiary.Entity.Diary() {
                    ID = Guid.Parse(strID),
                    Mood = txtMood.Text,
                    Content = txtContent.Text,
                    DateTime = DateTime.Parse(dpDateTime.Value.ToString()),
                    Weather = txtWeather.Text
                };
                dataAccess.UpdateDiary(diary);
                // State is cleared and the boxes emptied before GoBack. OnNavigatedFrom runs
                // during GoBack and stores only non-empty text, so with empty boxes nothing is
                // written back and the next visit starts blank.
                ClearState();//清空状态
                txtContent.Text = "";
                txtMood.Text = "";
                txtWeather.Text = "";
                this.NavigationService.GoBack();
            }
            else {
                // A new entry never stores an empty field: each blank box gets a placeholder
                // string instead.
                if (txtMood.Text == "") {
                    txtMood.Text = "未填写";
                }
                if (txtContent.Text == "") {
                    txtContent.Text = "未填写";
                }
                if (txtWeather.Text == "")
                {
                    txtWeather.Text = "未填写";
                }
                MoodDiary.Entity.Diary diary = new MoodDiary.Entity.Diary()
                {
                    ID = Guid.NewGuid(),
                    Mood = txtMood.Text,
                    Content = txtContent.Text,
                    DateTime = DateTime.Parse(dpDateTime.Value.ToString()),
                    Weather = txtWeather.Text
                };
                dataAccess.AddDiary(diary);
                txtContent.Text = "";
                txtMood.Text = "";
                txtWeather.Text = "";
                ClearState();//清空状态
                this.NavigationService.GoBack();
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Discards the entry only after OK; on Cancel the page stays and the typed text
            // remains.
            if (MessageBox.Show("您确定不保存当前日记吗？", "保存日记", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                txtContent.Text = "";
                txtMood.Text = "";
                txtWeather.Text = "";
                ClearState();//清空状态
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Runs on every navigation away, including to the date picker's page, so typed text
        /// survives that round trip. Empty boxes are skipped, which leaves any earlier value under
        /// that key untouched.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (txtContent.Text != "")
            {
                PhoneApplicationService.Current.State["txtContent"] = txtContent.Text;
            }
            if (txtMood.Text != "")
            {
                PhoneApplicationService.Current.State["txtMood"] = txtMood.Text;
            }
            if (txtWeather.Text != "")
            {
                PhoneApplicationService.Current.State["txtWeather"] = txtWeather.Text;
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Restores whatever OnNavigatedFrom stored; after ClearState the keys hold empty strings,
        /// so the boxes come back empty.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (PhoneApplicationService.Current.State.Keys.Contains("txtContent"))
            {
                txtContent.Text = PhoneApplicationService.Current.State["txtContent"].ToString();
            }
            if (PhoneApplicationService.Current.State.Keys.Contains("txtMood"))
            {
                txtMood.Text = PhoneApplicationService.Current.State["txtMood"].ToString();
            }
            if (PhoneApplicationService.Current.State.Keys.Contains("txtWeather"))
            {
                txtWeather.Text = PhoneApplicationService.Current.State["txtWeather"].ToString();
            }
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// 清空状态
        /// </summary>
        private void ClearState()
        {
            // Keys are set to empty strings rather than removed, so they stay present for the
            // Contains checks in OnNavigatedTo.
            PhoneApplicationService.Current.State["txtContent"] = "";
            PhoneApplicationService.Current.State["txtMood"] = "";
            PhoneApplicationService.Current.State["txtWeather"] = "";
        }
    }
}
