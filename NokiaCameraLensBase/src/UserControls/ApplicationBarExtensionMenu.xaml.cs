/*
 * A pop-up menu whose entries pair a text with an action. The entries are kept in an observable
 * collection bound to the list, so added entries appear at once. Show makes the menu visible,
 * starts the tilt-in storyboard and raises OpenChanged. Hide only starts the tilt-out storyboard;
 * collapsing and the second OpenChanged happen in its Completed handler. IsOpen therefore stays
 * true until the hide animation ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Nokia.CameraLensBase.UserControls
{
    public partial class ApplicationBarExtensionMenu : UserControl
    {
        internal ObservableCollection<ApplicationBarExtensionMenuItem> items;

        public bool IsOpen
        {
            get { return Visibility == Visibility.Visible; }
        }

        public ApplicationBarExtensionMenu()
        {
            InitializeComponent();          
            items = new ObservableCollection<ApplicationBarExtensionMenuItem>();
            List.ItemsSource = items;
        }

        public void AddEntry(string text, Action action)
        {
            var item = new ApplicationBarExtensionMenuItem(text, action);
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public void Show()
        {
            Visibility = System.Windows.Visibility.Visible;
            ShowTiltStoryboard.Begin();
            if (OpenChanged != null)
            {
                OpenChanged(this, new EventArgs());
            }
        }

        public void Hide()
        {
            HideTiltStoryboard.Begin();
        }

        private void ListBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (List.SelectedItem != null)
            {
                var selected = (ApplicationBarExtensionMenuItem)List.SelectedItem;
                // The entry's action runs before the menu starts hiding.
                selected.SelectedAction();
                Hide();
                // Clearing the selection lets the same entry be chosen again. The SelectionChanged
                // event this raises is skipped by the null check above.
                List.SelectedItem = null;
            }
        }

        private void HideTiltStoryboard_Completed(object sender, EventArgs e)
        {
            Visibility = System.Windows.Visibility.Collapsed;
            if (OpenChanged != null)
            {
                OpenChanged(this, new EventArgs());
            }
        }

        public event EventHandler OpenChanged;
    }
}
