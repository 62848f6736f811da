// Stand-in for UnityEngine.GraphicsBuffer (Unity engine): only named by `using static` in the game; a GPU buffer has nothing to hold here.
using System;

namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Vertex = 1,
            Index = 2,
            CopySource = 4,
            CopyDestination = 8,
            Structured = 16,
            Raw = 32,
            Append = 64,
            Counter = 128,
            IndirectArguments = 256,
            Constant = 512
        }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
        }

        public Target target { get; private set; }
        public int count { get; private set; }
        public int stride { get; private set; }

        public void Dispose() { }
        public void Release() { }
    }
}
