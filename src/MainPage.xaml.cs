/*
 * Start page that lists all diary entries, newest first, with their count, and leads to the add,
 * detail and delete actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using MoodDiary.Entity;
using System.IO.IsolatedStorage;

namespace MoodDiary
{
    public partial class MainPage : PhoneApplicationPage
    {
        
        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded fires again when the page is returned to, for example after AddDiary calls
        /// GoBack, so the list is reloaded and shows the saved change.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        /// <summary>
        /// 获得数据
        /// </summary>
        private void GetData() {
            DataAccess dataAccess = new DataAccess();
            lbxTitle.ItemsSource = dataAccess.GetAllDiary();
            // Items.Count follows the ItemsSource set just above, so it equals the number of
            // entries read.
            DiaryCount.Text = lbxTitle.Items.Count.ToString();
        }

        /// <summary>
        /// 新增日记的click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewDiary_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/AddDiary.xaml", UriKind.Relative));
        }

        private void DeleteDiary_Click(object sender, EventArgs e)
        {
            // -1 means no row is selected; the user is asked to select one and nothing is deleted.
            if (lbxTitle.SelectedIndex == -1)
            {
                MessageBox.Show("请选中您要删除的那行的序号！");
                return;
            }
            else
            {
                // The ID is taken before the dialog, from the Diary object bound to the selected
                // row.
                var guid=((MoodDiary.Entity.Diary)lbxTitle.SelectedValue).ID;
                if (MessageBox.Show("您真的要删除此日志吗？", "确认信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    GetData();
                    DataAccess dataAccess = new DataAccess();
                    dataAccess.DelDiary(guid);
                    MessageBox.Show("成功删除！");
                    // Reloads after deletion so the list and the count drop the removed entry.
                    lbxTitle.ItemsSource = dataAccess.GetAllDiary();
                    DiaryCount.Text = lbxTitle.Items.Count.ToString();
                }
            }

        }

        /// <summary>
        /// 关于界面
        /// </summary>
        private void Email_Click(object sender, EventArgs e)
        {
            MessageBox.Show("1.点击新增按钮进入编辑页面\r\n2.点击序号然后可以点击删除按钮删除日记\r\n3.点击日期可以查看内容\r\n作者：J.D.\r\nEmail:author@mail.example");
        }

        private void link_Click(object sender, RoutedEventArgs e)
        {
            // The Tag of the clicked link is passed to the detail page as the ID query value.
            this.NavigationService.Navigate(new Uri("/DiaryDetail.xaml?ID=" + ((sender as HyperlinkButton).Tag), UriKind.Relative));
        }
    }
}
