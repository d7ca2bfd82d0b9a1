using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RollerCoaster.Tests
{
    // The engine stand-in is static: each test starts from an empty world
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
            // The tests' screen points assume this 1280x720 screen, whose centre is (640, 360).
            Screen.SetResolution(1280, 720, true);
        }

        public virtual void Dispose()
        {
            // Exceptions the game raised during the test fail it here.
            Assert.Empty(EngineLoop.exceptions);
            EngineLoop.Reset();
        }
    }
}
