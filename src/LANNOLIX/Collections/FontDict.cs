using System;
using System.Collections.Generic;

namespace LANNOLIX.Collections
{
    /// <summary>
    /// Font id to the name of the font bundle that holds it.
    /// </summary>
    [Serializable]
    public class FontDict : Dictionary<string, string>
    {
    }
}
