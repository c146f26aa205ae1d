/*
 * Represents one label in a searchable list. Update decides whether the label matches the search
 * text and rebuilds a TextBlock in which the parts of the name that match each search word are
 * bold. Selection and removal go back to the owner through the two delegates passed to the
 * constructor, and SelectOrRemoveCommand chooses between them by IsPartialShared. Name comes from
 * the presentation label unless a subclass overrides it, and every rebuild of the text reads it.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class VMClmLabelItem : ReactiveObject
    {
        private SelectLabelDelegate _selectLabel;
        private RemoveLabelDelegate _removeLabel;

        private TextBlock _boldedName;
        private ClmPresentationLabel _presentationLabel;
        private readonly ILogWrapper _logger;
        private bool _isPartialShared;
        /// <summary>
        /// Font size, family and colour are shared by every TextBlock built for this item.
        /// </summary>
        private double _fontSize = 17;
        private FontFamily _fontFamily = new FontFamily("SegoeUI");
        private SolidColorBrush _foregroundBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 51, 51, 51));

        private RelayCommand _selectOrRemoveCommand;

        public virtual string Name
        {
            get { return _presentationLabel.Name; }
        }

        /// <summary>
        /// Stays false until Update runs, because the constructor does not set it.
        /// </summary>
        public bool IsValidToShow { get; private set; }

        /// <summary>
        /// Select and Remove return a new command on each read, while SelectOrRemoveCommand is
        /// created once and reused.
        /// </summary>
        public RelayCommand Select => new RelayCommand(select);

        public RelayCommand Remove => new RelayCommand(remove);

        public RelayCommand SelectOrRemoveCommand
        {
            get
            {
                if (_selectOrRemoveCommand == null)
                {
                    _selectOrRemoveCommand = new RelayCommand(SelectOrRemove);
                }
                return _selectOrRemoveCommand;
            }
        }

        public TextBlock BoldedName
        {
            get => _boldedName;
            set => _boldedName = this.RaiseAndSetIfChangedTS(ref _boldedName, value);
        }

        public bool IsPartialShared
        {
            get => _isPartialShared;
            set => _isPartialShared = this.RaiseAndSetIfChangedTS(ref _isPartialShared, value);
        }

        //empty constructor for xaml
        public VMClmLabelItem()
        { }

        public VMClmLabelItem(ClmPresentationLabel presentationLabel, bool isPartialShared, ILogWrapper logger, SelectLabelDelegate selectLabel = null, RemoveLabelDelegate removeLabel = null)
        {
            _presentationLabel = presentationLabel;
            this.IsPartialShared = isPartialShared;
            this._selectLabel = selectLabel;
            this._removeLabel = removeLabel;
            this._logger = logger;

            // Builds the plain, unbolded name right away, so the item can be shown before any
            // search.
            buildBoldedName(null);
        }

        private void SelectOrRemove()
        {
            // Partially shared labels are selected; all other labels are removed.
            if (IsPartialShared)
            {
                select();
            }
            else
            {
                remove();
            }
        }

        private void select()
        {
            // Does nothing when no delegate was supplied.
            _selectLabel?.Invoke(this);
        }

        private void remove()
        {
            _removeLabel?.Invoke(this);
        }

        public void Update(string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                // Visibility tests the whole search text as one literal, case-insensitive
                // substring, while the bolding below works word by word. Example: for the name
                // Sales Deck, the search de sa hides the item because de sa does not occur, yet Sa
                // and De are still bolded.
                var regex = new Regex(Regex.Escape(searchText), RegexOptions.IgnoreCase);
                var item = regex.Matches(this.Name);
                var match = item != null && item.Count > 0 ? item[0] : null;
                IsValidToShow = match != null;
                buildBoldedName(searchText);
            }
            else
            {
                IsValidToShow = true;
                buildBoldedName(searchText);
            }
        }

        private void buildBoldedName(string searchText)
        {
            try
            {
                // With no search text the name is shown as plain text.
                if (string.IsNullOrEmpty(searchText))
                {
                    this.BoldedName = new TextBlock
                    {
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        FontFamily = _fontFamily,
                        FontSize = _fontSize,
                        Foreground = _foregroundBrush,
                        Text = Name,
                    };

                    return;
                }

                var boldedName = new TextBlock
                {
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Foreground = _foregroundBrush,
                    FontFamily = _fontFamily,
                    FontSize = _fontSize
                };

                // A null or empty name leaves the TextBlock with no runs.
                if (!string.IsNullOrEmpty(Name))
                {
                    List<Match> matches = new List<Match>();
                    Windows.UI.Text.FontWeight boldWeight = FontWeights.Bold;
                    Windows.UI.Text.FontWeight normalWeight = FontWeights.Normal;

                    // Splits on spaces and drops empty entries and duplicates, so a word typed
                    // twice is searched only once.
                    var searchWords = searchText.Trim().Split(
                        new[] { ' ' },
                        StringSplitOptions.RemoveEmptyEntries).Distinct();

                    foreach (var word in searchWords)
                    {
                        // Only the first case-insensitive occurrence of each word is marked.
                        var wordMatch = new Regex(Regex.Escape(word), RegexOptions.IgnoreCase).Matches(Name).Cast<Match>().FirstOrDefault();
                        if (wordMatch != null)
                        {
                            matches.Add(wordMatch);
                        }
                    }

                    if (matches.Count > 0)
                    {
                        var sorted = from m in matches orderby m.Index select m;
                        // One flag per character; overlapping matches set the same flags, so they
                        // merge into one bold stretch.
                        var boldIt = new bool[Name.Length];
                        foreach (var m in sorted)
                        {
                            for (int i = m.Index; i < m.Index + m.Length; i++)
                            {
                                boldIt[i] = true;
                            }
                        }

                        // Name is non-empty here, so index zero exists. Characters are collected
                        // while their flag equals active, and a run is emitted each time the flag
                        // changes. Example: Sales Deck with the words de and sa flags positions 0,
                        // 1, 6 and 7, which gives the runs Sa bold, "les " normal, De bold and ck
                        // normal.
                        var active = boldIt[0];
                        var sb = new StringBuilder();

                        for (var i = 0; i < Name.Length; i++)
                        {
                            if (active == boldIt[i])
                            {
                                sb.Append(Name.Substring(i, 1));
                            }
                            else
                            {

                                boldedName.Inlines.Add(new Run { Text = sb.ToString(), FontWeight = active ? boldWeight : normalWeight });

                                sb = new StringBuilder(Name.Substring(i, 1));
                                active = boldIt[i];
                            }
                        }

                        // Emits the last collected stretch, which the loop never adds itself.
                        if (sb.Length > 0)
                        {
                            boldedName.Inlines.Add(new Run { Text = sb.ToString(), FontWeight = active ? boldWeight : normalWeight });
                        }
                    }
                    else
                    {
                        boldedName.Inlines.Add(new Run { Text = Name, FontWeight = FontWeights.Normal });
                    }
                }

                this.BoldedName = boldedName;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and BoldedName keeps its previous value.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Both delegates receive the item that raised the command.
        /// </summary>
        public delegate void SelectLabelDelegate(VMClmLabelItem item);

        public delegate void RemoveLabelDelegate(VMClmLabelItem item);
    }
}
