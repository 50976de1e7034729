using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BraraVan.Host;
using Xunit;
using Xunit.Abstractions;

namespace BraraVan.Tests
{
    public class ScratchTests
    {
        readonly ITestOutputHelper o;
        public ScratchTests(ITestOutputHelper o) { this.o = o; }
        static object F(object t, string n) { for (var ty = t.GetType(); ty != null; ty = ty.BaseType) { var f = ty.GetField(n, BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.DeclaredOnly); if (f != null) return f.GetValue(t);} return null; }

        [Fact]
        public void Scratch()
        {
            Driver.Start(1);
            Driver.Play("click 600 440");
            for (int s = 0; s < 5; s++)
            {
                foreach (var e in EngineHost.FindAll<Enemy>())
                {
                    var cur = (BraraVan.Base.Waypoint<BraraVan.Base.Position3>)F(e, "curWP");
                    o.WriteLine($"{e.name} pos {e.transform.position} rot {e.transform.eulerAngles} wp {cur?.pos3} rotateDir {F(e,"rotateDir")} aggr {F(e,"aggressive")} exh {F(e,"exhaustion")}");
                }
                Driver.Play("space");
                o.WriteLine("--");
            }
        }
    }
}
