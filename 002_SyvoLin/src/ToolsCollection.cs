using SyvoLin.Tools;
using System.Collections.Generic;

namespace SyvoLin
{
    /// <summary>
    /// Every chip's tool, in the order they are checked and flashed.
    /// </summary>
    public class ToolsCollection : List<ITool>
    {
        public ToolsCollection()
        {
            Add(new ASM1042A());
            Add(new ASM1074());
            Add(new ConexantAudio());
            Add(new SynapticsDisplayPort());
            Add(new IntelT3Dock());
        }
    }
}
