/*
 * Turns a flat list of actions into trees of dependent actions and returns only the roots still to
 * be executed. Three passes run in order. New files and directories are attached under the action
 * for their parent directory. Moved-file linking returns the list unchanged. Deleted directories
 * are made to wait for their deleted children. Each pass returns only actions not marked Linked,
 * so later passes see the reduced list.
 */
using System.Collections.Generic;
using System.Linq;

using SyncLib.Utilities;

namespace SyncLib.Syncing
{
    public static class SyncHandlerActionLinker
    {
        public static List<ISyncHandleAction> LinkActions(List<ISyncHandleAction> actions)
        {
            actions = LinkNewDirectoryAndNewFileActions(actions);            
            actions = LinkMovedFileActions(actions);
            actions = LinkDeletedDirectoryActions(actions);

            return actions;
        }

        public static List<ISyncHandleAction> LinkNewDirectoryAndNewFileActions(List<ISyncHandleAction> actions)
        {
            foreach (ISyncHandleAction action in actions)
            {
                if (action is CreateDirectorySyncHandleAction || action is CreateFileSyncHandleAction)
                {
                    IDirectorySyncHandleAction dirAction = action as IDirectorySyncHandleAction;

                    // Any directory action whose normalised path equals this action's normalised
                    // parent qualifies, and Find takes the first. Example: a new file with parent
                    // "a" is attached to the action for "a" and then dropped from the returned
                    // list.
                    ISyncHandleAction parentDirAction = actions
                        .Where(a => a is IDirectorySyncHandleAction).ToList()
                        .Find(parentDirectoryAction =>
                        {
                            return
                                PathHelper.NormalizeRelativePath(dirAction.Handler.CompareEvent.Event.Parent) ==
                                    PathHelper.NormalizeRelativePath(parentDirectoryAction.Handler.CompareEvent.Event.Path);
                        });

                    if (parentDirAction != null)
                    {
                        parentDirAction.LinkToParent(dirAction);
                    }
                }
            }

            return actions.Where(action => !action.Linked).ToList();
        }

        public static List<ISyncHandleAction> LinkMovedFileActions(List<ISyncHandleAction> actions)
        {
            return actions;
        }

        public static List<ISyncHandleAction> LinkDeletedDirectoryActions(List<ISyncHandleAction> actions)
        {
            foreach (ISyncHandleAction action in actions)
            {
                if (action is DeletedDirectorySyncHandleAction)
                {
                    ISyncHandleActionDependsOnDelete delDirAction = action as ISyncHandleActionDependsOnDelete;

                    // Each deleted action whose parent is this directory becomes a dependency.
                    // Afterwards the directory is Linked and drops out, while unlinked deleted
                    // children stay at the top level and start it when they finish. Example:
                    // deleting a with a/x and a/y leaves x and y as roots.
                    actions.FindAll(childAction =>
                    {
                        return PathHelper.NormalizeRelativePath(delDirAction.Handler.CompareEvent.Event.Path) == 
                                PathHelper.NormalizeRelativePath(childAction.Handler.CompareEvent.Event.Parent);
                    })
                    .Where(childAction => childAction is ISyncHandleActionDeleted)
                    .Select(childAction => childAction as ISyncHandleActionDeleted).ToList()
                    .ForEach(child =>                        
                    {
                        delDirAction.LinkChild(child);
                    });
                }
            }

            return actions.Where(action => !action.Linked).ToList();
        }
    }
}
