using System;
using System.Collections.Generic;

namespace BrandNewUI
{
    /// <summary>
    /// Handlers of input actions, as a MappingSet takes them.
    /// </summary>
    public class Callbacks : Dictionary<InputAction, Action<InputKeyActionType>>
    {
    }
}
