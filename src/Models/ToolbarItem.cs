/*
 * One entry of the toolbar: a button that runs the action with ActionId, painted in the colours
 * ButtonColors gives its command Key, or an expander that takes up what a line leaves over.
 */
namespace MpcHcVideoEditor.Models;

public sealed record ToolbarItem(ToolbarItemKind Kind, string ActionId = "", string Key = "");
