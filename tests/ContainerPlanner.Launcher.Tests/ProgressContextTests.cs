/*
 * Checks ProgressContext: which open item is Current, which messages Changed reports, how Progress
 * is computed, and that a second Dispose does nothing.
 */
using System.Collections.Generic;
using Xunit;

namespace ContainerPlanner.Launcher.Tests
{
    public class ProgressContextTests
    {
        [Fact]
        public void InnermostOpenProgressIsCurrentAndEveryChangeIsRaised()
        {
            var context = new ProgressContext();
            var shown = new List<string>();
            // Records the message of each event, or null when nothing is open.
            context.Changed += (sender, args) => shown.Add(args.Progress?.Message);

            using (var outer = context.Create("Downloaden", 2))
            {
                using (var inner = context.Create("Uitpakken", 1))
                {
                    Assert.Same(inner, context.Current);
                    inner.Step("bestand.txt");
                }

                Assert.Same(outer, context.Current);
                outer.SetMessage("Klaar");
            }

            Assert.Null(context.Current);
            // The sequence is: create, create, step, end inner (outer again), set message, end
            // outer (nothing open, so null).
            Assert.Equal(new[] { "Downloaden", "Uitpakken", "bestand.txt", "Downloaden", "Klaar", null }, shown);
        }

        [Fact]
        public void ProgressIsTheFractionDoneAndZeroWithoutCount()
        {
            var context = new ProgressContext();
            var progress = context.Create("Downloaden", 4);
            progress.Step();
            Assert.Equal(0.25f, progress.Progress);
            // SetProgress sets the step outright: 3 of 4 is 0.75.
            progress.SetProgress(3);
            Assert.Equal(0.75f, progress.Progress);

            Assert.Equal(0f, context.Create("Verbinden met server", 0).Progress);
        }

        [Fact]
        public void DisposingTwiceEndsTheProgressOnce()
        {
            var context = new ProgressContext();
            var outer = context.Create("Uitpakken bestanden", 1);
            var inner = context.Create("Uitpakken bestanden", 3);

            inner.Dispose();
            // The second Dispose finds the item already gone, so outer stays Current.
            inner.Dispose();

            Assert.Same(outer, context.Current);
        }
    }
}
