/*
 * The plainest window over a ScenePlan: one list of pictures under their set headings, a button
 * that starts a new set at the selected picture, and one that runs the plan. Regrouping renumbers
 * the plan so every new name follows; Result holds what the run changed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

public sealed class SceneListWindow : Window
{
    private readonly ScenePlan _plan;
    private readonly ListBox _list = new();
    private readonly TextBlock _summary = new() { Margin = new Thickness(0, 0, 0, 8) };

    public SceneResult? Result { get; private set; }

    public SceneListWindow(ScenePlan plan)
    {
        _plan = plan;
        Title = "Sort pictures into sets";
        Width = 560;
        Height = 600;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var split = new Button { Content = "New set from here", Margin = new Thickness(0, 0, 8, 0) };
        split.Click += (_, _) => Split();
        var run = new Button { Content = plan.IntoFolders ? "Move into set folders" : "Rename them" };
        run.Click += (_, _) => Run();
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        buttons.Children.Add(split);
        buttons.Children.Add(run);

        var root = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(_summary, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(_summary);
        root.Children.Add(buttons);
        root.Children.Add(_list);
        Content = root;
        Fill();
    }

    /// <summary>Set headings, each followed by its pictures as "old name → new name".</summary>
    private void Fill()
    {
        _summary.Text = _plan.OverallCertainty;
        _list.Items.Clear();
        foreach (var scene in _plan.Scenes)
        {
            _list.Items.Add(new ListBoxItem { Content = $"{scene.Heading}   {scene.CertaintyShown}", IsEnabled = false });
            foreach (var photo in scene.Photos)
                _list.Items.Add(new ListBoxItem { Content = $"    {photo.Name}  →  {photo.Shown}", Tag = photo });
        }
    }

    /// <summary>The selected picture and those after it in its set become a set of their own.</summary>
    private void Split()
    {
        if ((_list.SelectedItem as ListBoxItem)?.Tag is not ScenePhoto photo) return;
        var scene = SceneSorter.Holding(_plan, photo);
        if (scene == null) return;
        int at = scene.Photos.IndexOf(photo);
        if (at == 0) return;
        var moved = scene.Photos.Skip(at).ToList();
        foreach (var p in moved) scene.Photos.Remove(p);
        scene.IsYours = true;
        _plan.Scenes.Insert(_plan.Scenes.IndexOf(scene) + 1,
            new Scene(0, moved, 0) { MovesToFolder = scene.MovesToFolder, IsYours = true });
        SceneSorter.Renumber(_plan);
        Fill();
    }

    private void Run()
    {
        Result = SceneSorter.Apply(_plan);
        DialogResult = true;
    }
}
