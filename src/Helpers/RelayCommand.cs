/*
 * The ICommand a row made in code runs when clicked, such as a HistoryEntry in the undo/redo step
 * list: it runs the action it was made with and can always run.
 */
using System;
using System.Windows.Input;

namespace MpcHcVideoEditor.Helpers;

/// <summary>A command that runs one action.</summary>
public sealed class RelayCommand(Action run) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => run();
}
