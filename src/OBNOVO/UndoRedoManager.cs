using System;
using System.Collections.Generic;

namespace OBNOVO
{
    // Central coordinator for undo/redo operations
    public static class UndoRedoManager
    {
        private static readonly Stack<IUndoableAction> _undoStack = new Stack<IUndoableAction>();
        private static readonly Stack<IUndoableAction> _redoStack = new Stack<IUndoableAction>();

        // Flag to prevent recursive recording during undo/redo operations
        public static bool IsUndoRedoInProgress { get; set; } = false;

        // Flag to temporarily disable recording (for batch operations, etc.)
        public static bool IsSuspended { get; set; } = false;



        public static event EventHandler UndoRedoPerformed;

        // Record a new action
        public static void RecordAction(IUndoableAction action)
        {
            // Actions arriving during a replay or a suspension are dropped, so redo history stays
            // intact.
            if (IsUndoRedoInProgress || IsSuspended)
                return;

            _undoStack.Push(action);
            // Any new edit makes the redo branch invalid.
            _redoStack.Clear(); // Clear redo stack when new action is performed

        }


        // Check if undo is available
        public static bool CanUndo => _undoStack.Count > 0;

        // Check if redo is available
        public static bool CanRedo => _redoStack.Count > 0;

        // Perform undo operation
        public static void Undo()
        {
            if (!CanUndo) return;

            var action = _undoStack.Pop();
            // If action.Undo throws, the action has already been popped and is lost from both
            // stacks.
            action.Undo();
            _redoStack.Push(action);

            // The event is raised with a null sender because the manager is static.
            UndoRedoPerformed?.Invoke(null, EventArgs.Empty);
        }

        // Perform redo operation
        public static void Redo()
        {
            if (!CanRedo) return;

            var action = _redoStack.Pop();
            action.Redo();
            _undoStack.Push(action);

            UndoRedoPerformed?.Invoke(null, EventArgs.Empty);
        }

        // Clear all history
        public static void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }
    }
}
