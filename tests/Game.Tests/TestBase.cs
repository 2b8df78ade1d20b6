/*
 * Resets the engine around each test, gives each test a fresh temporary data path, and disables
 * parallel runs.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestBase : IDisposable
{
    protected TestBase()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
