using WelnoTra.ProxyPlayground.ViewModels;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WelnoTra.ProxyPlayground.Views;

public partial class AppView : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Null if the DataContext is not an AppViewModel.
    /// </summary>
    public AppViewModel ViewModel
    {
        get { return DataContext as AppViewModel; }
    }

    public AppView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reads the assembly version directly, so it can differ from AppUpdater.CurrentVersion on
    /// installed builds.
    /// </summary>
    public string ProgramVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns a task that completes on the next click of btn. If the button is never clicked the
    /// task never completes and the handler stays attached.
    /// </summary>
    public Task WhenClicked(Button btn)
    {
        // Create a TaskCompletionSource to represent the pending result
        var tcs = new TaskCompletionSource<bool>();

        // Define the event handler
        RoutedEventHandler handler = null;
        handler = (s, e) =>
        {
            // Detaching first ensures SetResult runs only once; a second call would throw.
            btn.Click -= handler; // Unsubscribe to prevent multiple triggers
            tcs.SetResult(true); // Complete the task
        };

        // Subscribe to the Click event
        btn.Click += handler;

        // Return the Task
        return tcs.Task;
    }
}
