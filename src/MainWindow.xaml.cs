/*
 * Scans a chosen folder tree for .pxe files and checks each one's project Version, INSTRUMENT
 * lines and REVISION line with ContainsInvalidCharacters, showing the results in a bound list and
 * writing them to a log. SelectFolder_Click fills _allPxes through SelectFiles and the lazy
 * recursive GetFiles. Process_Click then walks whichever collection SelectedPxes currently shows,
 * resetting each item and recording its messages through PxeItem.AddIssue. CanSelectFolder,
 * CanProcess and CanCancel enable and disable the buttons around each phase. Cancel_Click only
 * sets _cancelled, which the processing loop checks before each item.
 */
using Fluke.Calibration.Logger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using static System.Windows.Forms.DialogResult;
using WinForms = System.Windows.Forms;

namespace AnalyzePxeProperties;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters call this with no
    /// argument.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new(propertyName));

    private ObservableCollection<PxeItem> _selectedPxes = new();
    private ObservableCollection<PxeItem> _allPxes = new();
    private PxeItem _selectedItem;
    private string _selectedPath = "";
    private bool _canCancel;
    private bool _canProcess;
    private bool _canSelectFolder;
    private double _percentComplete;
    private int _countWithIssues;
    private bool _cancelled;

    public MainWindow()
    {
        InitializeComponent();

        // The window is its own binding source, so every property below must raise PropertyChanged
        // for the UI to update.
        DataContext = this;

        CanSelectFolder = true;
        CanProcess = true;
        CanCancel = false;
    }

    #region Data

    /// <summary>
    /// Percent complete
    /// </summary>
    public double PercentComplete
    {
        get => _percentComplete;
        set
        {
            _percentComplete = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Procedure count in the search directory
    /// </summary>
    public int ProcedureCount => _allPxes.Count;

    /// <summary>
    /// Procedure count in the search directory with issues found
    /// </summary>
    public int ProcedureCountWithIssues
    {
        get => _countWithIssues;
        set
        {
            _countWithIssues = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Whether or not the cancel processing button should be enabled
    /// </summary>
    public bool CanCancel
    {
        get => _canCancel;
        set
        {
            _canCancel = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Whether or not the process procedures button should be enabled
    /// </summary>
    public bool CanProcess
    {
        // Setting this to true is not enough to enable the button: with an empty _allPxes it still
        // reads false, for example right after a folder with no .pxe files.
        get => _canProcess && _allPxes.Count > 0;
        set
        {
            _canProcess = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Whether or not the select folder button should be enabled
    /// </summary>
    public bool CanSelectFolder
    {
        get => _canSelectFolder;
        set
        {
            _canSelectFolder = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// PXEs that have been discovered in the search path
    /// </summary>
    public ObservableCollection<PxeItem> SelectedPxes
    {
        get => _selectedPxes;
        set
        {
            _selectedPxes = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Currently selected procedure item
    /// </summary>
    public PxeItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Currently selected search directory path
    /// </summary>
    public string SelectedPath
    {
        get => _selectedPath;
        set
        {
            _selectedPath = value;
            NotifyPropertyChanged();
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// A cancelled dialog or a blank path changes nothing and keeps the previous list.
    /// </summary>
    private async void SelectFolder_Click(object sender, RoutedEventArgs e)
    {
        using WinForms.FolderBrowserDialog f = new();

        if (f.ShowDialog() == OK && !string.IsNullOrWhiteSpace(f.SelectedPath))
        {
            try
            {
                CanSelectFolder = false;
                CanProcess = false;

                SelectFiles(f.SelectedPath);

                // Assigned only after scanning, so a failure in SelectFiles leaves the previous
                // path shown.
                SelectedPath = f.SelectedPath;
            }
            catch (Exception ex)
            {
                WinForms.MessageBox.Show(ex.Message, "Analyze PXE Properties Error");
            }
            finally
            {
                CanSelectFolder = true;
                // Raising CanProcess here also refreshes the getter's _allPxes.Count check after a
                // rescan.
                CanProcess = true;
            }
        }
    }

    private void SelectFiles(string path)
    {
        try
        {
            using var _ = new WaitCursor();
            ProcedureCountWithIssues = 0;

            // A fresh collection is assigned through SelectedPxes so the list binding is notified;
            // this also drops any checkbox filter from an earlier run.
            _allPxes = new();
            SelectedPxes = _allPxes;

            // GetFiles is lazy, so the directory walk happens during the foreach below, adding
            // items one at a time.
            var files = GetFiles(path, "*.pxe", true);

            foreach (string file in files)
            {
                _allPxes.Add(new(file));
            }
        }
        catch (Exception e)
        {
            WinForms.MessageBox.Show($"There was a problem searching sub-directories of {path} for PXE files.{Environment.NewLine}Error: {e.Message}", "Analyze PXE Properties Error");
        }
        finally
        {
            // ProcedureCount has no setter of its own, so its change must be raised by hand
            // whenever _allPxes is replaced.
            NotifyPropertyChanged(nameof(ProcedureCount));
            NotifyPropertyChanged(nameof(ProcedureCountWithIssues));
        }
    }

    /// <summary>
    /// Depth-first iterator that yields a folder's own matches before recursing into each
    /// subfolder. A folder that cannot be listed, for files or for subfolders, is skipped silently,
    /// so an unreadable branch just contributes nothing instead of stopping the walk.
    /// </summary>
    private IEnumerable<string> GetFiles(string folder, string filter, bool recursive)
    {
        string[] files = null;

        try
        {
            files = Directory.GetFiles(folder, filter);
        }
        catch
        { }

        if (files is not null)
        {
            foreach (string file in files)
                yield return file;
        }

        if (recursive)
        {
            files = null;
            try
            {
                files = Directory.GetDirectories(folder);
            }
            catch
            { }

            if (files is not null)
            {
                foreach (string subFolder in files)
                {
                    foreach (var subDirFile in GetFiles(subFolder, filter, recursive))
                        yield return subDirFile;
                }
            }
        }
    }

    /// <summary>
    /// Only sets a flag; the processing loop reads it once per item, so the current file always
    /// finishes first.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => _cancelled = true;

    /// <summary>
    /// The whole run executes synchronously inside this click handler on the UI thread.
    /// </summary>
    private void Process_Click(object sender, RoutedEventArgs e)
    {
        using var _ = new WaitCursor();

        ProcedureCountWithIssues = 0;
        _cancelled = false;

        // A new logger is set up for each run and writes to the application's base directory.
        var logger = new Logger();
        logger.SetLogDirectory(AppDomain.CurrentDomain.BaseDirectory);
        logger.SetLogName("analysis_output");
        logger.Verbosity = LogMessageVerbosity.High;
        logger.UseUTC = false;
        logger.Enabled = true;

        logger.Log("**********************************************************");
        logger.Log($"Analyze Path: {SelectedPath}");
        logger.Log($"PXEs Found: {SelectedPxes.Count}");
        logger.Log("**********************************************************");

        int count = 0;

        try
        {
            CanSelectFolder = false;
            CanProcess = false;
            CanCancel = true;

            // This walks _selectedPxes, so when the filter checkbox is on, only the filtered items
            // are processed.
            foreach (var pxeItem in _selectedPxes)
            {
                if (_cancelled)
                    break;

                logger.Log($"Processing: {pxeItem.Path}");

                // count is pre-incremented, so with 4 items the values are 25, 50, 75 and 100.
                PercentComplete = (double)++count / _selectedPxes.Count * 100;
                // Clears the initial "Not processed" entry or the messages from an earlier run
                // before new ones are added.
                pxeItem.ResetIssuesFound();
                SelectedItem = pxeItem;
                // Gives the UI a chance to show the progress and selection and to deliver a Cancel
                // click before this item is loaded.
                EventProcessing.WpfDoEvents();

                // Load PXE
                logger.Log("Loading PXE file...");
                Fluke.Calibration.Metcal.Pxe pxe = null;
                try
                {
                    // A file that cannot be opened counts as one issue and is skipped; the loop
                    // moves on to the next item.
                    pxe = new(pxeItem.Path);
                }
                catch (Exception ex)
                {
                    logger.Log(ex, true);
                    pxeItem.AddIssue(ex.Message, true);
                    ProcedureCountWithIssues++;
                    continue;
                }
                using var loadedPxe = pxe;

                // Open project
                logger.Log("Opening project file...");
                // Failures from here on are not caught per item; they end the whole run through
                // the outer catch, and the using declarations still release the package and stream.
                using var projMem = pxe.OpenMcProj();
                // A missing project stream is recorded as an error, and the later issue check then
                // counts the item.
                if (projMem is not null)
                {
                    // Load project
                    logger.Log("Loading project file...");
                    var projDoc = XDocument.Load(projMem);

                    // Get project version property
                    logger.Log("Getting project properties...");
                    string nspace = "http://schemas.microsoft.com/developer/msbuild/2003";

                    // The document's first descendant is its root element, so this yields the
                    // first Version element in the MSBuild namespace anywhere in the project, or
                    // an empty string when there is none.
                    var projPro = (from n in projDoc.Descendants()
                                   select new
                                   {
                                       Version = HandleEmptySequence(n.Descendants(XName.Get("Version", nspace))),
                                   }).First();

                    // Analyze project version property
                    logger.Log($"Analyzing project Version property: '{projPro.Version}'");
                    if (projPro.Version.ContainsInvalidCharacters())
                    {
                        string message = $"Project Version property contains invalid characters: '{projPro.Version}'";
                        logger.Log($"**** {message}");
                        pxeItem.AddIssue(message, true);
                    }

                    // Parse main procedure file
                    foreach (string mcFile in pxe.FilesMc)
                    {
                        // Determine if the file is the main procedure
                        bool.TryParse((from n in projDoc.Descendants()
                                       where n.Name.LocalName == "Compile" && n.Attribute("Include").Value == mcFile
                                       from nn in n.Descendants()
                                       where nn.Name.LocalName == "MainProcedure"
                                       select nn)?.FirstOrDefault()?.Value ?? "False", out bool isMainProc);

                        // isMainProc is true only when a Compile element whose Include equals this
                        // file name has a MainProcedure child whose text parses as true. A missing
                        // element falls back to "False", and unparsable text leaves it false.
                        if (isMainProc)
                        {
                            logger.Log($"Loading Main Procedure: '{mcFile}'");
                            byte[] bytesMc = pxe.ReadMc(mcFile);
                            // Only CR LF separates lines here, so in text with bare LF endings the
                            // whole file is one string and only its first line can match the
                            // StartsWith tests below.
                            string[] linesMc = Encoding.UTF8.GetString(bytesMc, 0, bytesMc.Length).Split(new[] { "\r\n" }, StringSplitOptions.None);

                            // Capture instrument lines
                            logger.Log("Finding INSTRUMENT lines...");
                            // StartsWith is case-sensitive and needs the keyword at column zero,
                            // so indented or lower-case lines are not analyzed.
                            var instList = (from l in linesMc where l.StartsWith("INSTRUMENT:") select l).ToList();
                            foreach (string inst in instList)
                            {
                                // Replace removes every occurrence of the keyword, not only the
                                // prefix, before trimming.
                                string s = inst.Replace("INSTRUMENT:", "").Trim();

                                logger.Log($"Analyzing INSTRUMENT line: '{s}'");
                                if (s.ContainsInvalidCharacters())
                                {
                                    string message = $"Procedure INSTRUMENT line contains invalid characters: '{s}'";
                                    logger.Log($"**** {message}");
                                    pxeItem.AddIssue(message, true);
                                }
                            }

                            // Capture revision lines
                            logger.Log("Finding REVISION line...");
                            // Only the first REVISION line is checked; later ones are ignored.
                            var rev = (from l in linesMc where l.StartsWith("REVISION:") select l).FirstOrDefault();

                            if (!string.IsNullOrEmpty(rev))
                            {
                                string s = rev.Replace("REVISION:", "").Trim();

                                logger.Log($"Analyzing REVISION: '{s}'");
                                if (s.ContainsInvalidCharacters())
                                {
                                    string message = $"Main procedure REVISION line contains invalid characters: '{s}'";
                                    logger.Log($"**** {message}");
                                    pxeItem.AddIssue(message, true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    string message = "Unable to open project file";
                    logger.Log($"**** {message}");
                    pxeItem.AddIssue(message, true);
                }

                // Clean-up
                logger.Log("Cleaning up...");
                projMem?.Dispose();
                pxe?.Dispose();

                // An item with no issues gets an informational message that leaves its text gray.
                // That message is also what GetFilteredList uses to exclude the item.
                if (pxeItem.IssuesFound.Count == 0)
                {
                    string message = "No issues found in this PXE";
                    logger.Log(message);
                    pxeItem.AddIssue(message, false);
                }
                else
                {
                    ProcedureCountWithIssues++;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure that reaches here ends the whole run, and the remaining items keep
            // whatever messages they had.
            logger.Log(ex, true);
            WinForms.MessageBox.Show(ex.Message, "Analyze PXE Properties Error");
        }
        finally
        {
            CanSelectFolder = true;
            CanProcess = true;
            CanCancel = false;

            logger.Log("**********************************************************");
            logger.Log("Analysis complete");
            logger.Log("**********************************************************");

            logger.Flush();

            NotifyPropertyChanged(nameof(ProcedureCountWithIssues));
            // The message shown depends on whether Cancel was clicked during this run.
            WinForms.MessageBox.Show(_cancelled ? "Processing cancelled." : "Processing complete. Review the list for issues found.", "Analyze PXE Properties");

            // Progress resets only after the message box is dismissed, so the bar stays at its
            // final value until then.
            PercentComplete = 0;
        }
    }

    /// <summary>
    /// Returns an empty string for no match; otherwise returns the text of the first matching
    /// element.
    /// </summary>
    private string HandleEmptySequence(IEnumerable<XElement> seq) => seq.Count() == 0 ? string.Empty : seq.First().Value;

    /// <summary>
    /// Builds a snapshot of items whose messages contain neither "not processed" nor "no issues
    /// found", ignoring case, so only processed items with problems remain. Items added later will
    /// not appear in it.
    /// </summary>
    private ObservableCollection<PxeItem> GetFilteredList() => new ObservableCollection<PxeItem>((from item in _allPxes where !item.IssuesFoundString.ToLower().Contains("not processed") && !item.IssuesFoundString.ToLower().Contains("no issues found") select item).ToList());

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        // A null IsChecked counts as unchecked and restores the full list.
        if ((sender as CheckBox).IsChecked.GetValueOrDefault())
            SelectedPxes = GetFilteredList();
        else
            SelectedPxes = _allPxes;
    }

    /// <summary>
    /// Keeps the item being processed visible as Process_Click moves SelectedItem.
    /// </summary>
    private void SelectedPxesListView_SelectionChanged(object sender, SelectionChangedEventArgs e) => (sender as ListBox).ScrollIntoView(SelectedItem);
    #endregion
}
