using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BelvoVex.App.Mvvm;

/// <summary>Base of the view-models: raises PropertyChanged when a property's value changes.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    /// <summary>
    /// Raised only from SetProperty, with the name of the property that changed.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Stores <paramref name="value"/> and raises PropertyChanged; false when it was already there.</summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // The default comparer uses Equals, so setting an equal value raises no event.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        // The name comes from CallerMemberName, which is the property setter that made the call.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        return true;
    }
}

/// <summary>An ICommand that runs an action, enabled while the optional condition holds.</summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        // Requeries are driven by WPF's CommandManager on input and focus changes, so this command
        // never raises the event itself.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Without a condition, the command is always enabled.
    /// </summary>
    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => _execute();
}
