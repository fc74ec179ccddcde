// The program keeps its state in statics (Globals, Configuration, UndoRedoManager) and the update
// check shares one download folder, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
