/*
 * Seven string dependency properties, one per piece of about-page text, each registered with a
 * static changed callback. The callback copies the new value into one named element built by
 * InitializeComponent: Text for text blocks, Content for the service terms and privacy elements.
 * The wrapper properties only read and write the dependency property store, so every update,
 * whether set in code, in XAML or by binding, reaches the screen through the callbacks. The
 * constructor loads the element tree before applying right-to-left mirroring.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Nokia.CameraLensBase.RightToLeft;

namespace Nokia.CameraLensBase
{
    public partial class BaseAboutPage : UserControl
    {
        /// <summary>
        /// The changed callback runs only when the value actually changes, so setting the same
        /// string twice does not touch the block again.
        /// </summary>
        public static readonly DependencyProperty VersionTextProperty =
            DependencyProperty.Register(
                "VersionText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(VersionTextPropertyChanged)
                );

        /// <summary>
        /// No default value is given, so each property starts at null and its element shows
        /// whatever the XAML gave it until the property is first set to a different value.
        /// </summary>
        public static readonly DependencyProperty ServiceTermsTextProperty =
            DependencyProperty.Register(
                "ServiceTermsText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(ServiceTermsTextPropertyChanged)
            );

        /// <summary>
        /// Pairs with PrivacyPolicyBlock, which, like ServiceTermsBlock, is filled through Content
        /// instead of Text.
        /// </summary>
        public static readonly DependencyProperty PrivacyPolicyTextProperty =
            DependencyProperty.Register(
                "PrivacyPolicyText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(PrivacyPolicyTextPropertyChanged)
            );
        
        public static readonly DependencyProperty CopyrightTextProperty =
            DependencyProperty.Register(
                "CopyrightText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(CopyrightTextPropertyChanged)
        );

        public static readonly DependencyProperty NokiaCopyrightTextProperty =
            DependencyProperty.Register(
                "NokiaCopyrightText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(NokiaCopyrightTextPropertyChanged)
        );

        public static readonly DependencyProperty ThirdPartyCopyrightTextProperty =
            DependencyProperty.Register(
                "ThirdPartyCopyrightText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(ThirdPartyCopyrightTextPropertyChanged)
        );

        /// <summary>
        /// Its block is also the only one whose flow direction can be changed, through
        /// SetExtraLegalTextFlowDirection.
        /// </summary>
        public static readonly DependencyProperty ExtraLegalTextProperty =
            DependencyProperty.Register(
                "ExtraLegalText",
                typeof(string),
                typeof(BaseAboutPage),
                new PropertyMetadata(ExtraLegalTextPropertyChanged)
        );

        /// <summary>
        /// Texts set before this constructor finishes would find no named elements, so
        /// InitializeComponent must stay first.
        /// </summary>
        public BaseAboutPage()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the mirroring sees the loaded element tree.
            Nokia.CameraLensBase.RightToLeft.RightToLeftUtils.InvertIfRightToLeftCulture(this);
        }

        /// <summary>
        /// Setting the property to null throws here, because ToString is called on the new value
        /// without a check.
        /// </summary>
        private static void VersionTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static and shared by every page, so it reaches the instance whose
            // value changed through sender; the property's owner type is this class.
            BaseAboutPage page = sender as BaseAboutPage;
            // NewValue is already a string here, and ToString on a string returns that same
            // string, so the call only changes the static type from object.
            page.VersionBlock.Text = args.NewValue.ToString();
        }


        /// <summary>
        /// Holds no field of its own; a read returns what the store holds, including a value set by
        /// binding, and a write only fires the callback when the value differs.
        /// </summary>
        public string VersionText
        {
            get { return (string)GetValue(VersionTextProperty); }
            set { SetValue(VersionTextProperty, value); }
        }

        private static void ServiceTermsTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            // Terms and privacy go into Content rather than Text, so their elements are content
            // controls, not text blocks.
            page.ServiceTermsBlock.Content = args.NewValue.ToString();
        }


        /// <summary>
        /// Follows the same pattern as VersionText, but its callback writes to Content.
        /// </summary>
        public string ServiceTermsText
        {
            get { return (string)GetValue(ServiceTermsTextProperty); }
            set { SetValue(ServiceTermsTextProperty, value); }
        }

        private static void PrivacyPolicyTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            // Example: setting PrivacyPolicyText to "Privacy" sets the element's Content to
            // "Privacy"; setting "Privacy" again leaves the element untouched.
            page.PrivacyPolicyBlock.Content = args.NewValue.ToString();
        }

        
        public string PrivacyPolicyText
        {
            get { return (string)GetValue(PrivacyPolicyTextProperty); }
            set { SetValue(PrivacyPolicyTextProperty, value); }
        }

        private static void CopyrightTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            page.CopyrightBlock.Text = args.NewValue.ToString();
        }

        public string CopyrightText
        {
            get { return (string)GetValue(CopyrightTextProperty); }
            set { SetValue(CopyrightTextProperty, value); }
        }

        private static void NokiaCopyrightTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            page.NokiaCopyrightBlock.Text = args.NewValue.ToString();
        }

        public string NokiaCopyrightText
        {
            get { return (string)GetValue(NokiaCopyrightTextProperty); }
            set { SetValue(NokiaCopyrightTextProperty, value); }
        }

        private static void ThirdPartyCopyrightTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            // Fills ThirdPartyCopyrightBlock the same way.
            page.ThirdPartyCopyrightBlock.Text = args.NewValue.ToString();
        }

        public string ThirdPartyCopyrightText
        {
            get { return (string)GetValue(ThirdPartyCopyrightTextProperty); }
            set { SetValue(ThirdPartyCopyrightTextProperty, value); }
        }

        private static void ExtraLegalTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BaseAboutPage page = sender as BaseAboutPage;
            // Changing the text here does not change any flow direction set earlier through
            // SetExtraLegalTextFlowDirection.
            page.ExtraLegalTextBlock.Text = args.NewValue.ToString();
        }

        public string ExtraLegalText
        {
            get { return (string)GetValue(ExtraLegalTextProperty); }
            set { SetValue(ExtraLegalTextProperty, value); }
        }

        /// <summary>
        /// Only the extra legal block can take its own flow direction; the null check lets this be
        /// called before the element exists.
        /// </summary>
        public void SetExtraLegalTextFlowDirection(FlowDirection direction)
        {
            if (ExtraLegalTextBlock != null)
            {
                // Only this block's direction changes; the mirroring applied to the whole page in
                // the constructor stays as it is.
                ExtraLegalTextBlock.FlowDirection = direction;
            }
        }
    }
}
