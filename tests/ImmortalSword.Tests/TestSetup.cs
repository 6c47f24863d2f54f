using System;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImmortalSword.Tests
{
    /// <summary>Each test starts on an empty scene.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }
    }
}
