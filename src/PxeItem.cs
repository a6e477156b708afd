/*
 * Holds one PXE file's path and the list of messages found for it, raising change notifications so
 * a bound list row can update. Each item starts with "Not processed" in gray. ResetIssuesFound
 * empties the list before analysis, and AddIssue appends messages, turning the text red on any
 * error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace AnalyzePxeProperties
{
    public class PxeItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new(propertyName));

        private string _path = "";
        private Visibility _itemVisibility;
        /// <summary>
        /// This starting text is what the main window's filter looks for to exclude unprocessed
        /// items.
        /// </summary>
        private List<string> _issuesFound = new() { "Not processed" };
        private Brush _issueTextColor = new SolidColorBrush(Colors.DarkGray);

        public PxeItem(string path) => Path = path;

        public string Path { get => _path; set { _path = value; NotifyPropertyChanged(); } }

        public Visibility ItemVisibility { get => _itemVisibility; set { _itemVisibility = value; NotifyPropertyChanged(); } }

        public List<string> IssuesFound
        {
            get => _issuesFound;
            set
            {
                _issuesFound = value;

                // Notify sets and sub-sets
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(IssuesFoundString));
            }
        }
        public string IssuesFoundString => string.Join(Environment.NewLine, IssuesFound);

        public Brush IssueTextColor { get => _issueTextColor; set { _issueTextColor = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// The list is changed in place, so only IssuesFoundString is announced. Red stays in
        /// effect through later non-error messages until ResetIssuesFound.
        /// </summary>
        public void AddIssue(string message, bool isError = false)
        {
            if (isError)
                IssueTextColor = new SolidColorBrush(Colors.Red);

            _issuesFound.Add(message);

            // Notify sub-sets
            NotifyPropertyChanged(nameof(IssuesFoundString));
        }

        public void ResetIssuesFound()
        {
            IssueTextColor = new SolidColorBrush(Colors.DarkGray);

            _issuesFound.Clear();

            // Notify sub-sets
            NotifyPropertyChanged(nameof(IssuesFoundString));
        }

        /// <summary>
        /// Collapsed gives up the item's space, so a filtered list shows no gaps.
        /// </summary>
        public void SetVisibility(bool visible) => ItemVisibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }
}
