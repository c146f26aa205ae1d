namespace SeltaVo.View.Controls
{
    using CommunityToolkit.Mvvm.Input;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Input;
    using System;
    using Tortenex.CrmDesktop.Views.Controls;

    public sealed partial class FroalaRichTextEditorContainer : UserControl
    {
        private Popup _parentPopup;

        /// <summary>
        /// Is raised when Froala content changes, returning the entire HTML document.
        /// </summary>
        public event EventHandler<string> ContentChanged;

        /// <summary>
        /// Raised when telemetry is received from the editor.
        /// </summary>
        public event EventHandler<FroalaTelemetryEventArgs> TelemetryReceived;

        /// <summary>
        /// Raised when the editor has completed its cleanup process and resources have been released.
        /// </summary>
        public event EventHandler CleanupCompleted;

        /// <summary>
        /// Gets or sets the HTML content of the rich text editor.
        /// </summary>
        public string HtmlContent
        {
            get => InnerEditor.HtmlContent;
            set => InnerEditor.HtmlContent = value;
        }

        /// <summary>
        /// Gets or sets the editor mode (Standard or Restricted).
        /// </summary>
        public EditorMode Mode
        {
            get => InnerEditor.Mode;
            set => InnerEditor.Mode = value;
        }

        /// <summary>
        /// Gets or sets the maximum number of visible characters. If zero, no maximum is applied.
        /// </summary>
        public int MaxVisibleCharacters
        {
            get => InnerEditor.MaxVisibleCharacters;
            set => InnerEditor.MaxVisibleCharacters = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="FroalaRichTextEditorLabels"/> class used to customize the labels in the editor.
        /// </summary>
        public FroalaRichTextEditorLabels LabelOverrides
        {
            get => InnerEditor.LabelOverrides;
            set => InnerEditor.LabelOverrides = value;
        }

        /// <summary>
        /// Sizes itself to the app window at construction only, so a later window resize is not
        /// followed. The popup can be given now or later through SetParentPopup.
        /// </summary>
        public FroalaRichTextEditorContainer(Popup parentPopup)
        {
            _parentPopup = parentPopup;
            this.InitializeComponent();
            this.Height = App.Window.Bounds.Height;
            this.Width = App.Window.Bounds.Width;

            // Only the negative button is wired; it closes the popup and leaves the editor content
            // as last reported through ContentChanged.
            this.DialogButtons.NegativeCmd = new RelayCommand(OnCloseClick);
      
            this.InnerEditor.ContentChanged += this.InnerEditor_ContentChanged;
            this.InnerEditor.TelemetryReceived += this.InnerEditor_TelemetryReceived;
            this.InnerEditor.Unloaded += this.InnerEditor_Unloaded;
        }

        public void SetParentPopup(Popup popup)
        {
            _parentPopup = popup;
        }

        private void OnCloseClick()
        {
            // With no popup set, the close button does nothing.
            if (_parentPopup != null)
                _parentPopup.IsOpen = false;
        }

        /// <summary>
        /// Cleanup runs when the inner editor leaves the visual tree. The CleanupCompleted
        /// subscription is added here, not in the constructor, so it is attached only once teardown
        /// starts.
        /// </summary>
        private async void InnerEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            InnerEditor.CleanupCompleted += InnerEditor_CleanupCompleted;
            await InnerEditor.CleanupAsync();
        }

        /// <summary>
        /// Event handler that is invoked when the cleanup of the Froala editor is completed. Notifies subscribers about
        /// the completion through the <see cref="CleanupCompleted"/> event and unsubscribes from related events.
        /// </summary>
        /// <param name="sender">The source of the event, typically the <see cref="FroalaRichTextEditor"/> instance.</param>
        /// <param name="e">Event data associated with the cleanup completion.</param>
        private void InnerEditor_CleanupCompleted(object sender, EventArgs e)
        {
            // Subscribers are told before the handlers are detached. Detaching all four here means
            // a second Unloaded will not start another cleanup.
            CleanupCompleted?.Invoke(this, e);

            // Unsubscribe from events to prevent memory leaks
            InnerEditor.ContentChanged -= InnerEditor_ContentChanged;
            InnerEditor.TelemetryReceived -= InnerEditor_TelemetryReceived;
            InnerEditor.Unloaded -= InnerEditor_Unloaded;
            InnerEditor.CleanupCompleted -= InnerEditor_CleanupCompleted;
        }

        /// <summary>
        /// Re-raised with this container as sender, so listeners need not know the inner editor.
        /// </summary>
        private void InnerEditor_TelemetryReceived(object sender, FroalaTelemetryEventArgs eventArgs)
        {
            TelemetryReceived?.Invoke(this, eventArgs);
        }
         /// <summary>
         /// Forwards the whole HTML document on each change, not a diff.
         /// </summary>
         private void InnerEditor_ContentChanged(object sender, string newHtml)
        {
            ContentChanged?.Invoke(this, newHtml);
        }

        public override string ToString()
        {
            return $"{nameof(FroalaRichTextEditorContainer)} containing: {this.InnerEditor}";
        }
    }
}
