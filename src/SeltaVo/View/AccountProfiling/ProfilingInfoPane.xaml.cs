/*
 * A WinUI user control that exposes a bindable comment with a length limit, a profiling template,
 * and localized label strings for its markup. The constructor replaces the default limit of 256
 * with the value from the account profiling repository, which it gets through the service locator,
 * so that repository must be resolvable before the control is built.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;
using SeltaVo.Repository;
using SeltaVo.ViewModel.AccountProfiling;

namespace SeltaVo.View.AccountProfiling
{
    public sealed partial class ProfilingInfoPane : UserControl
    {
        public static readonly DependencyProperty CommentProperty =
                DependencyProperty.Register(nameof(Comment), typeof(string), typeof(ProfilingInfoPane), new PropertyMetadata(null));

        /// <summary>
        /// The metadata default of 256 applies only until the constructor sets the repository's
        /// limit.
        /// </summary>
        public static readonly DependencyProperty MaxCommentLengthProperty =
                DependencyProperty.Register(nameof(MaxCommentLength), typeof(int), typeof(ProfilingInfoPane), new PropertyMetadata(256));

        public string Comment
        {
            // The default value is null, so this returns null until a comment is set.
            get => GetValue(CommentProperty) as string;
            set => SetValue(CommentProperty, value);
        }

        public int MaxCommentLength
        {
            get => (int)GetValue(MaxCommentLengthProperty);
            set => SetValue(MaxCommentLengthProperty, value);
        }

        /// <summary>
        /// Being init-only, the template can be assigned only in an object initializer.
        /// </summary>
        public VMProfilingTemplate Template { get; init; }

        /// <summary>
        /// These labels are read from the message managers on each access and raise no change
        /// notification.
        /// </summary>
        public string InstructionsMessage => VaultCrmCommonMessageManager.InstructionsMessage;

        public string InformationMessage => CoreMessageManager.InformationMessage;

        public string NameMessage => CommonMessageManager.NameMessage;

        public string StatusMessage => CoreMessageManager.StatusMessage;

        public string DueDateMessage => TabletMessageManager.HomeTasksColDuedateMessage;

        public string ProductMessage => VaultCrmCommonMessageManager.ProductMessage;

        public string CountryMessage => MedicalInquiryMessageManager.CountryMessage;

        public string DescriptionMessage => CoreMessageManager.DescriptionMessage;

        public ProfilingInfoPane()
        {
            InitializeComponent();

            // This runs after InitializeComponent and overrides the metadata default with a
            // locally set value.
            MaxCommentLength = ServiceLocator.Current.GetInstance<RepoAccountProfiling>().MaxCommentLength;
        }
    }
}
