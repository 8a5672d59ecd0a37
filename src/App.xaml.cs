using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace MoodDiary
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        #region 手机应用程序初始化

        /// <summary>
        /// Set once the frame has been created, so a second call does not build another frame.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// The handler is attached before InitializeComponent so that exceptions raised while
        /// loading the XAML also reach it.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Keep the phone awake while debugging.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        // 在首次启动应用程序时读取此项。
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活时(被置于前台)读取此项。
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 应用程序停用时(在发送到后台时)读取此项。
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 项目实例终止时读取此项。
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 应用程序的根框架无法完成导航。
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Only breaks into the debugger. Without one attached, nothing else is done here.
            if (Debugger.IsAttached)
            {
                // 导航失败; 断开到调试器
                Debugger.Break();
            }
        }

        #region 常规错误处理代码

        // 代码执行时引发未处理的异常(例如: 引用的字符串为 null)
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so the exception still counts as unhandled after the
            // debugger break.
            if (Debugger.IsAttached)
            {
                // 发生未处理异常; 断开到调试器
                Debugger.Break();
            }
        }

        // 初始化手机应用程序(例如启动)
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建要导航到本机应用程序的框架，但直到执行所有必要的初始化之后才会真正导航到此框架
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is only set after the first navigation completes, so nothing renders
            // before the first page exists. The handler then removes itself, so it runs only once.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 使用 RootFrame 中的项目处理导航失败时的情况
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }


        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 一次性地设置 RootVisual 以允许应用程序呈现。
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 已完成初始化，请删除此处理程序
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        #endregion
    }
}
