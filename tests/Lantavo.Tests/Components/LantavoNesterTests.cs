/*
 * Runs LantavoNester.PlacePrintObjects on one task of five equal objects and checks how rows and
 * nests form on the roll. Objects step along by their width plus the nesting distance until the
 * roll width, plus any tolerance, would be exceeded. With SavePaperCut, a full row continues below
 * in the same nest unless MaximumHeight would be passed. The call also empties the task's own
 * object list.
 */
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoNesterTests
    {
        // Five 200 x 300 mm objects of one task on a 914 mm roll with a 10 mm gap.
        private static LantavoPrintTask FiveObjectsOnA914Roll()
        {
            var task = new LantavoPrintTask();
            for (int i = 0; i < 5; i++)
            {
                task.PrintObjects.Add(new LantavoPrintObject
                {
                    PanelRectangle = new LantavoMillimeterRectangle(0, 0, 200, 300),
                    WhiteBorder = new LantavoMillimeterBorder(),
                    PrintPosition = new LantavoMillimeterPosition(),
                    RollWidth = 914,
                });
            }
            return task;
        }

        private static LantavoPrintSetting Nest(bool savePaperCut)
        {
            // A nesting distance of 10 mm gives a 210 mm step for 200 mm objects.
            return new LantavoPrintSetting { NestingMode = LantavoNestMode.Nest, NestingDistance = 10, SavePaperCut = savePaperCut };
        }

        [Fact]
        public void FourObjectsFitARowAndTheFifthStartsANewNest()
        {
            var task = FiveObjectsOnA914Roll();
            var objects = task.PrintObjects.ToList();

            var nests = LantavoNester.PlacePrintObjects(new[] { task }, Nest(false), 0);

            Assert.Equal(new[] { 4, 1 }, nests.Select(n => n.PrintObjects.Count));
            // Lefts are 0, 210, 420 and 630; a fifth at 840 would end at 1040 mm, past 914, so it
            // starts the second nest at 0.
            Assert.Equal(new double[] { 0, 210, 420, 630, 0 }, objects.Select(o => o.PrintPosition.Left));
            Assert.All(objects, o => Assert.Equal(0, o.PrintPosition.Top));
            // The objects are moved out of the task into the nests.
            Assert.Empty(task.PrintObjects);
        }

        [Fact]
        public void SavingPaperPutsTheFifthObjectBelowTheRowInTheSameNest()
        {
            var task = FiveObjectsOnA914Roll();
            var fifth = task.PrintObjects.Last();

            var nests = LantavoNester.PlacePrintObjects(new[] { task }, Nest(true), 0);

            Assert.Equal(5, Assert.Single(nests).PrintObjects.Count);
            Assert.Equal(0, fifth.PrintPosition.Left);
            // Top 310 is the 300 mm row height plus the 10 mm distance.
            Assert.Equal(310, fifth.PrintPosition.Top);
        }

        [Fact]
        public void SavingPaperStillClosesTheNestWhenTheMaximumHeightIsReached()
        {
            var setting = Nest(true);
            setting.MaximumHeight = 500;

            var nests = LantavoNester.PlacePrintObjects(new[] { FiveObjectsOnA914Roll() }, setting, 0);

            // A second row would end at 310 + 300 = 610 mm, above the 500 mm limit, so the fifth
            // object opens a new nest.
            Assert.Equal(new[] { 4, 1 }, nests.Select(n => n.PrintObjects.Count));
        }

        [Fact]
        public void RollWidthToleranceLetsASlightlyWiderRowFit()
        {
            // 4 x 210 + 200 = 1040 mm; a roll of 1035 mm needs 5 mm tolerance for the fifth object.
            var task = FiveObjectsOnA914Roll();
            foreach (var o in task.PrintObjects) o.RollWidth = 1035;

            // The last argument is the tolerance added to the roll width: 1035 + 5 = 1040 mm,
            // which is exactly what the fifth object needs.
            var nests = LantavoNester.PlacePrintObjects(new[] { task }, Nest(false), 5);

            Assert.Equal(5, Assert.Single(nests).PrintObjects.Count);
        }

        [Fact]
        public void DoNestNeedsItsSettingsFirst()
        {
            // Only PrintTasksToNest is set; without the nesting settings DoNest throws.
            Assert.Throws<System.InvalidOperationException>(() => new LantavoNester { PrintTasksToNest = new LantavoPrintTask[0] }.DoNest());
        }
    }
}
