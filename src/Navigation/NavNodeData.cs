using UnityEngine;

namespace Onward.AI.Navigation
{
    public enum NavigationEditorMode { None, Edit, Add, Remove, Connections, LoadAndCreate, Settings, Count }
    /// <summary>
    /// Saved maps store these integer values, so each type keeps its number and Count, last, equals 7.
    /// </summary>
    public enum NodeTypes { Path, Cover = 1, Open = 2, Intersection = 3, ChokePoint = 4, OverWatch = 5, Doorway = 6, Count}

}
