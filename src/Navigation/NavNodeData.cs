using UnityEngine;

namespace Onward.AI.Navigation
{
    public enum NavigationEditorMode { None, Edit, Add, Remove, Connections, LoadAndCreate, Settings, Count }
    /// <summary>
    /// Explicit values skip numbers, so Count equals 6.
    /// </summary>
    public enum NodeTypes { Path, Intersection = 3, OverWatch = 5, Count}

}
