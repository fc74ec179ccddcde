/*
 * Records undoable edits: a Config's string, JSON object or binary value, a module's move in a
 * tree view, a module removal with its sub modules and connections, and a group of such edits.
 * Most actions capture their before and after state when built, then Undo writes back the before
 * state and Redo the after state. Around each write the action sets the static
 * UndoRedoManager.IsUndoRedoInProgress and clears it in a finally block. The flag is a plain bool
 * rather than a counter, so each action raises and lowers it on its own. CompositeAction runs its
 * list backward to undo and forward to redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    // Concrete action: Setting value changed
    public class SettingValueChangedAction : IUndoableAction
    {
        /// <summary>
        /// The Config and both strings are fixed at construction; Undo and Redo only assign these
        /// strings and never read the config's current value.
        /// </summary>
        private readonly Config _config;
        private readonly string _oldValue;
        private readonly string _newValue;

        public string Description => $"Change {_config.name} from '{_oldValue}' to '{_newValue}'";

        public SettingValueChangedAction(Config config, string oldValue, string newValue)
        {
            _config = config;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public void Undo()
        {
            // Setting this flag stops the value change from recording a new action while it is
            // being replayed; finally always clears it, even when the setter throws.
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.value = _oldValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }

        public void Redo()
        {
            // Redo uses the same guard as Undo, so assigning the new value is not recorded as a
            // fresh edit.
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.value = _newValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }
    }

    // Concrete action: Setting object (JSON) changed
    public class SettingObjectChangedAction : IUndoableAction
    {
        private readonly Config _config;
        /// <summary>
        /// The constructor stores the two references it receives, so a later change to either
        /// object shows up when it is replayed.
        /// </summary>
        private readonly IJSONType _oldValue;
        private readonly IJSONType _newValue;

        public string Description => $"Change {_config.name} object value";

        public SettingObjectChangedAction(Config config, IJSONType oldValue, IJSONType newValue)
        {
            _config = config;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public void Undo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.valueObject = _oldValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }

        public void Redo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.valueObject = _newValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }
    }

    // Concrete action: Setting binary value changed
    public class SettingBValueChangedAction : IUndoableAction
    {
        private readonly Config _config;
        /// <summary>
        /// The constructor keeps the array references it receives, so a later change to either
        /// array alters what Undo or Redo writes into bValue.
        /// </summary>
        private readonly byte[] _oldValue;
        private readonly byte[] _newValue;

        public string Description => $"Change {_config.name} binary value";

        public SettingBValueChangedAction(Config config, byte[] oldValue, byte[] newValue)
        {
            _config = config;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public void Undo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.bValue = _oldValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }

        public void Redo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                _config.bValue = _newValue;
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }
    }

    // Concrete action: Module moved in tree view
    public class ModuleMovedAction : IUndoableAction
    {
        /// <summary>
        /// Tree positions and parent modules for both ends of the move are captured once; Undo
        /// restores the old end and Redo the new end.
        /// </summary>
        private readonly TreeNode _movedNode;
        private readonly TreeNode _oldParentNode;
        private readonly int _oldIndex;
        private readonly TreeNode _newParentNode;
        private readonly int _newIndex;
        private readonly Module _movedModule;
        private readonly Module _oldParentModule;
        private readonly Module _newParentModule;
        private readonly ModuleCollection _modules;

        public string Description => $"Move module '{_movedModule?.moduleName}'";

        public ModuleMovedAction(TreeNode movedNode, TreeNode oldParentNode, int oldIndex,
                                TreeNode newParentNode, int newIndex,
                                Module movedModule, Module oldParentModule, Module newParentModule,
                                ModuleCollection modules)
        {
            _movedNode = movedNode;
            _oldParentNode = oldParentNode;
            _oldIndex = oldIndex;
            _newParentNode = newParentNode;
            _newIndex = newIndex;
            _movedModule = movedModule;
            _oldParentModule = oldParentModule;
            _newParentModule = newParentModule;
            _modules = modules;
        }

        public void Undo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                // Remove from current location
                _movedNode.Parent?.Nodes.Remove(_movedNode);

                // Re-insert at original location
                int safeIndex = Math.Min(_oldIndex, _oldParentNode.Nodes.Count);
                // Clamping keeps Insert in range when the parent has fewer children now: an old
                // index of 5 with 3 nodes present inserts at 3, the end. _oldParentNode must be
                // non-null here.
                _oldParentNode.Nodes.Insert(safeIndex, _movedNode);

                // Update data structure if needed
                _oldParentModule?.AddChild(_movedModule);
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }

        public void Redo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                // Remove from original location
                _movedNode.Parent?.Nodes.Remove(_movedNode);

                // Re-insert at new location
                int safeIndex = Math.Min(_newIndex, _newParentNode.Nodes.Count);
                // The same clamp applies against the new parent, and _newParentNode must be
                // non-null.
                _newParentNode.Nodes.Insert(safeIndex, _movedNode);

                // Update data structure if needed
                _newParentModule?.AddChild(_movedModule);
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }
    }

    // Concrete action: Module removed from tree view, with its sub modules and connections
    public class ModuleRemovedAction : IUndoableAction
    {
        private readonly Module _removedModule;
        /// <summary>
        /// Each tuple records the module, its parent module, its index in the collection, its tree
        /// node, that node's parent and its index there, with -1 when there is no tree node.
        /// </summary>
        private readonly List<(Module module, Module parent, int index, TreeNode node, TreeNode parentNode, int nodeIndex)> _removed;
        private readonly List<(AddressU32 connection, int index, TreeNode consumerNode, int nodeIndex)> _connections;
        private readonly ModuleCollection _modules;
        private readonly Action<Module> _remove;

        public string Description => $"Remove module '{_removedModule?.moduleName}'";

        // Taken before the removal: where each module, tree node and connection sits.
        public ModuleRemovedAction(Module removedModule, IEnumerable<Module> removed, IEnumerable<AddressU32> connections,
                                   ModuleCollection modules, Action<Module> remove)
        {
            _removedModule = removedModule;
            // A module with no tree node gets a null node and parent node, so Undo skips it when
            // restoring the tree.
            _removed = removed.Select(m => (m, m.ParentModule, modules.IndexOf(m), m.TreeNode, m.TreeNode?.Parent, m.TreeNode?.Index ?? -1)).ToList();
            // Distinct keeps a connection listed twice from being reinserted twice; the consumer
            // node is the parent of the connection's own tree node.
            _connections = connections.Distinct().Select(c => (c, c.Parent.IndexOf(c), c.TreeNode?.Parent, c.TreeNode?.Index ?? -1)).ToList();
            _modules = modules;
            _remove = remove;
        }

        public void Undo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                // Put back in ascending order of the recorded positions, so each lands where it was
                foreach (var r in _removed.OrderBy(x => x.index))
                    _modules.Insert(r.index, r.module);
                // Parent links are restored after the collection order, and a null parent is
                // skipped.
                foreach (var r in _removed)
                    r.parent?.AddChild(r.module);
                // Tree nodes go back only for modules that had a parent node, in ascending node
                // index and clamped to the current child count.
                foreach (var r in _removed.Where(x => x.parentNode != null).OrderBy(x => x.nodeIndex))
                    r.parentNode.Nodes.Insert(Math.Min(r.nodeIndex, r.parentNode.Nodes.Count), r.node);
                // Connections follow the same pattern, first into their parent's list and then
                // into the consumer's tree.
                foreach (var c in _connections.OrderBy(x => x.index))
                    c.connection.Parent.Insert(c.index, c.connection);
                foreach (var c in _connections.Where(x => x.consumerNode != null).OrderBy(x => x.nodeIndex))
                    c.consumerNode.Nodes.Insert(Math.Min(c.nodeIndex, c.consumerNode.Nodes.Count), c.connection.TreeNode);
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }

        public void Redo()
        {
            UndoRedoManager.IsUndoRedoInProgress = true;
            try
            {
                // Redo removes again through the supplied delegate rather than from the recorded
                // data, and the positions captured in the constructor stay in place for the next
                // Undo.
                _remove(_removedModule);
            }
            finally
            {
                UndoRedoManager.IsUndoRedoInProgress = false;
            }
        }
    }

    // Composite action: Group multiple actions as one
    public class CompositeAction : IUndoableAction
    {
        private readonly List<IUndoableAction> _actions;

        public string Description { get; }

        public CompositeAction(string description, List<IUndoableAction> actions)
        {
            Description = description;
            // The list is kept by reference, so changing it afterwards changes what this action
            // replays.
            _actions = actions;
        }

        public void Undo()
        {
            // Undo in reverse order
            for (int i = _actions.Count - 1; i >= 0; i--)
            {
                // Later actions are undone first, so each sees the state it left behind; for A
                // then B, Undo runs B then A.
                _actions[i].Undo();
            }
        }

        public void Redo()
        {
            // Redo in forward order
            for (int i = 0; i < _actions.Count; i++)
            {
                // Each inner action sets and clears the shared flag itself; the composite never
                // touches it.
                _actions[i].Redo();
            }
        }
    }
}
