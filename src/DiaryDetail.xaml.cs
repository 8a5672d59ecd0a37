/*
 * A page that shows one diary entry. When the page loads, it reads the "ID" query parameter,
 * fetches that entry through DataAccess, keeps it in the diary field and fills the text controls.
 * The Edit, Delete and Back handlers navigate onward, delete the entry, or return to the previous
 * page.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using MoodDiary.Entity;

namespace MoodDiary
{
    public partial class DiaryDetail : PhoneApplicationPage
    {
        /// <summary>
        /// Assigned only in PhoneApplicationPage_Loaded, so Edit_Click depends on the page having
        /// loaded first.
        /// </summary>
        private Diary diary;
        public DiaryDetail()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The indexer throws if the page is opened without an ID parameter, and Guid.Parse
            // throws if the value is not a GUID.
            string id = NavigationContext.QueryString["ID"];
            DataAccess da = new DataAccess();
            diary = da.GetByID(Guid.Parse(id));

            //赋值
            this.tbkDateTime.Text = diary.DateTime.ToString(@"yyyy年MM月dd日");
            this.tbkWeather.Text = diary.Weather;
            this.tbkMood.Text = diary.Mood;
            this.txtContent.Text = diary.Content;

        }

        private void Edit_Click(object sender, EventArgs e)
        {
            // Passes the loaded entry's ID plus type=edit as a relative query string to
            // AddDiary.xaml.
            this.NavigationService.Navigate(new Uri(@"/AddDiary.xaml?ID="+diary.ID+"&type=edit",UriKind.Relative));
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("您真的要删除此日志吗？", "确认信息", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // Deletion reads the ID from the query string again rather than using the loaded
                // diary field.
                string id = NavigationContext.QueryString["ID"];
                DataAccess da = new DataAccess();
                da.DelDiary(Guid.Parse(id));
                MessageBox.Show("成功删除！");
                this.NavigationService.GoBack();
            }
        }

        private void Back_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

    }
}
