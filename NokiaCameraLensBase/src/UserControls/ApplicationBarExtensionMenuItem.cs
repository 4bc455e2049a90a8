using System;
using System.Windows.Controls;

namespace Nokia.CameraLensBase.UserControls
{
    /// <summary>
    /// A view model class for an entry of the application bar extension menu, holding its title and the action run when it is selected.
    /// </summary>
    public class ApplicationBarExtensionMenuItem
    {
        public String Title { get; private set; }

        public Action SelectedAction { get; private set; }

        public ApplicationBarExtensionMenuItem(String text, Action selectionAction)
        {
            this.SelectedAction = selectionAction;
            this.Title = text;
        }
    }
}
