/*
 * Shows the device's menus one at a time and lets the user pick the one on screen, keeping all
 * state on the shared MainViewModel singleton. On load it selects the first menu if none is set.
 * When there is more than one menu, it starts a one-second dispatcher timer that moves to the next
 * menu once CurrentMenuLastClick is three seconds old. The left and right buttons and the timer
 * all change menus through AnimateMenuChange, which updates Menu and then slides copies of the old
 * and new content across BackgroundContainer. Selecting a menu stops rotation, sets the paper and
 * discount visibility, and then either confirms a priced paper in a popup or navigates, restarting
 * rotation if this page is still current.
 */
using SelfUI.Models;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Properties;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;
using MethodDecorator.Fody.Interfaces;
using NLog;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage : Page
    {
        /// <summary>
        /// Binding to the singleton lets XAML bindings and this code-behind read and write the same
        /// Menu, Paper and timing state.
        /// </summary>
        public MenuPage()
        {
            InitializeComponent();
            DataContext = ViewModel.MainViewModel.Instance;
           
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Resetting the idle marker makes the first automatic slide wait at least three
            // seconds after the page appears.
            ViewModel.MainViewModel.Instance.CurrentMenuLastClick = DateTime.Now;

            // An existing selection, for example one kept when coming back to this page, is left
            // as it is; only a null Menu falls back to the first device menu.
            if (ViewModel.MainViewModel.Instance.Menu == null)
            {
                List<MenuModel> menus = ViewModel.MainViewModel.Instance.Device.Menus;

                if (menus != null && menus.Count > 0)
                    ViewModel.MainViewModel.Instance.Menu = menus[0];
            }

            // With a null list or only one menu, `?.Count > 1` is false, so no timer is created on
            // this load.
            if (ViewModel.MainViewModel.Instance.Device.Menus?.Count > 1)
            {
                // A DispatcherTimer raises Tick on the UI thread, so Timer_Tick can change bound
                // state and controls directly.
                Timer = new System.Windows.Threading.DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(1);
                Timer.Tick += Timer_Tick;
                Timer.Start();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Null-conditional because a timer exists only when more than one menu was present at
            // load.
            Timer?.Stop();
        }

        private void SelectMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuModel selectedMenu = ViewModel.MainViewModel.Instance.Menu;

                if (selectedMenu == null)
                    return;

                // Rotation is paused so the displayed menu cannot change while the popup is open
                // or the page is changing.
                if (Timer != null)
                    Timer.Stop();

                Utilities.Player.Play(SOUND_TYPE.CLICK);

                // The menu is looked up again in the device list by Type, and the first menu with
                // that type is taken.
                ViewModel.MainViewModel.Instance.Menu = ViewModel.MainViewModel.Instance.Device.Menus.FirstOrDefault(f => f.Type == selectedMenu.Type);
                ViewModel.MainViewModel.Instance.Paper = ViewModel.MainViewModel.Instance.Menu.Papers.FirstOrDefault();
                ViewModel.MainViewModel.Instance.DiscountVisiable = ViewModel.MainViewModel.Instance.Menu.Discount ? Visibility.Visible : Visibility.Hidden;

                // A priced paper needs confirmation; ShowDialog blocks until the popup closes, so
                // the blur is cleared only afterwards.
                if (ViewModel.MainViewModel.Instance.Paper.Price > 0)
                {
                    ViewModel.MainViewModel.Instance.BlurRadius = 10;

                    AcceptMenuPopup acceptMenuPopup = new AcceptMenuPopup();
                    acceptMenuPopup.ShowDialog();

                    ViewModel.MainViewModel.Instance.BlurRadius = 0;
                }
                else
                {
                    // A free paper skips confirmation: PASSPHOTO menus go to NextMenuPage and
                    // every other type goes to NextBarcodePage.
                    if (ViewModel.MainViewModel.Instance.Menu.Type == MENU_TYPES.PASSPHOTO)
                        ViewModel.MainViewModel.Instance.NextMenuPage();
                    else
                        ViewModel.MainViewModel.Instance.NextBarcodePage();
                }

                // Rotation restarts only if navigation did not replace this page and a timer was
                // created.
                if (ViewModel.MainViewModel.Instance.CurrentPage is MenuPage)
                    if (ViewModel.MainViewModel.Instance.Device.Menus.Count > 1 && Timer != null)
                        Timer.Start();
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in SelectMenu_Click: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Null until Page_Loaded finds more than one menu.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer {  get; set; }
        /// <summary>
        /// Number of slide animations still running; the start button is re-enabled only when it
        /// drops back to zero, so quick repeated clicks cannot enable it early.
        /// </summary>
        private int runningSlides;

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer ticks every second but advances only after three idle seconds. For
            // example, after a click at t=0 the ticks at 1 s and 2 s do nothing, and the tick at 3
            // s slides.
            if ((DateTime.Now - ViewModel.MainViewModel.Instance.CurrentMenuLastClick).TotalSeconds >= 3)
            {
                // Resetting before the slide puts the next automatic change at least another three
                // seconds away.
                ViewModel.MainViewModel.Instance.CurrentMenuLastClick = DateTime.Now;

                AnimateMenuChange(() =>
                {
                    var menus = ViewModel.MainViewModel.Instance.Device.Menus;

                    if (menus == null || menus.Count == 0)
                        return;

                    var current = ViewModel.MainViewModel.Instance.Menu;

                    // A menu that is not in the list gives -1, which is treated as index 0.
                    int currentIndex = menus.IndexOf(current);

                    if (currentIndex == -1)
                        currentIndex = 0;

                    // With 3 menus and current index 2, (2+1)%3 gives 0, which wraps to the first
                    // menu.
                    int nextIndex = (currentIndex + 1) % menus.Count; // < -- En sondan basa döner

                    ViewModel.MainViewModel.Instance.Menu = menus[nextIndex];
                },forward: true);
            }
        }

        private void Left_Click(object sender, RoutedEventArgs e)
        {
            AnimateMenuChange(() => {
                var menus = ViewModel.MainViewModel.Instance.Device.Menus;

                if (menus == null || menus.Count == 0)
                    return;

                var current = ViewModel.MainViewModel.Instance.Menu;

                int currentIndex = menus.IndexOf(current);

                if (currentIndex == -1)
                    currentIndex = 0;

                // Adding Count before the modulo keeps the index non-negative. For index 0 of 3,
                // (0-1+3)%3 gives 2, the last menu.
                int prevIndex = (currentIndex - 1 + menus.Count) % menus.Count; // < -- Menüleri geriye doğru dolaşır

                ViewModel.MainViewModel.Instance.Menu = menus[prevIndex];

                // A manual change also updates the idle marker, which postpones the next automatic
                // slide by three seconds.
                ViewModel.MainViewModel.Instance.CurrentMenuLastClick = DateTime.Now;
            }, forward: false);
        }

        private void Right_Click(object sender, RoutedEventArgs e)
        {
            AnimateMenuChange(() => {
                var menus = ViewModel.MainViewModel.Instance.Device.Menus;

                if (menus == null || menus.Count == 0)
                    return;

                var current = ViewModel.MainViewModel.Instance.Menu;

                int currentIndex = menus.IndexOf(current);

                if (currentIndex == -1)
                    currentIndex = 0;

                int nextIndex = (currentIndex + 1) % menus.Count; // < -- En sondan basa döner

                ViewModel.MainViewModel.Instance.Menu = menus[nextIndex];

                ViewModel.MainViewModel.Instance.CurrentMenuLastClick = DateTime.Now;
            }, forward: true);
        }

        /// <summary>
        /// Reads MenuContentControl.Content before and after running the action, so the slide shows
        /// a change only if the action alters what that control displays.
        /// </summary>
        private void AnimateMenuChange(Action changeMenuAction, bool forward = true)
        {
            // Butonları geçici olarak kapat
            StartButton.IsEnabled = false;
            runningSlides++;

            // Create presenters fresh to avoid parent conflicts
            var oldContent = MenuContentControl.Content;
            // Order matters: old content is taken before the action runs and new content after it.
            changeMenuAction?.Invoke();
            var newContent = MenuContentControl.Content;

            // Önceki içerik
            var oldPresenter = new ContentPresenter
            {
                Content = oldContent,
                ContentTemplate = MenuContentControl.ContentTemplate
            };
            // Yeni içerik
            var newPresenter = new ContentPresenter
            {
                Content = newContent,
                ContentTemplate = MenuContentControl.ContentTemplate
            };

            // Transform'lar
            var oldTransform = new System.Windows.Media.TranslateTransform();
            var newTransform = new System.Windows.Media.TranslateTransform();

            // Each presenter gets its own transform so the two positions animate independently.
            oldPresenter.RenderTransform = oldTransform;
            newPresenter.RenderTransform = newTransform;

            // Grid'in actual width'ini al (boyut sorunlarını önler)
            double width = BackgroundContainer.ActualWidth;
            // ActualWidth is 0 before layout has run, so 800 is used for the distance in that
            // case.
            if (width == 0)
                width = 800; // fallback

            // Yeni içerik sağdan (forward ise) veya soldan (değilse) başlasın
            newTransform.X = forward ? width*0.8 : -width*0.8;
            // Example with width 1000 going forward: the new content starts at X=800 and moves to
            // 0, while the old content moves from 0 to -1000.
            oldTransform.X = 0;

            // All four animations share 750 ms, so the old slide's Completed handler also marks
            // the end of the fades and the new slide.
            var duration = TimeSpan.FromMilliseconds(750);

            // AnimasyonLar
            var oldMoveAnim = new DoubleAnimation
            {
                To = forward ? -width : width,
                Duration = duration,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            // EaseOut makes the incoming content slow down as it settles at 0.
            var newMoveAnim = new DoubleAnimation
            {
                To = 0,
                Duration = duration,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Opacity animasyonu - eski içerik içeri gelirken solmaya başlar
            var oldOpacityAnim = new DoubleAnimation
            {
                To = 0.3,
                Duration = duration
            };

            // Opacity animasyonu - yeni içerik içeri gelirken belirginleşir
            var newOpacityAnim = new DoubleAnimation
            {
                From = 0.3,
                To = 1.0,
                Duration = duration
            };

            // Presenter'ları ekle
            BackgroundContainer.Children.Add(oldPresenter);
            // Added after the old presenter, the new one draws on top when the two overlap in the
            // container.
            BackgroundContainer.Children.Add(newPresenter);

            // Animasyon bittiğinde presenter'ları kaldır ve button'u tekrar etkinleştir
            oldMoveAnim.Completed += (s, e) => {
                // The temporary presenters are removed so repeated slides do not pile up children
                // in BackgroundContainer.
                BackgroundContainer.Children.Remove(oldPresenter);
                BackgroundContainer.Children.Remove(newPresenter);
                // Only the last running slide enables the button again.
                if (--runningSlides == 0)
                    StartButton.IsEnabled = true;
            };

            // Animasyonları başlat
            oldTransform.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, oldMoveAnim);
            // The fade animations have no Completed handlers; cleanup depends only on oldMoveAnim.
            oldPresenter.BeginAnimation(System.Windows.UIElement.OpacityProperty, oldOpacityAnim);
            newTransform.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, newMoveAnim);
            newPresenter.BeginAnimation(System.Windows.UIElement.OpacityProperty, newOpacityAnim);
        }
    }
}
