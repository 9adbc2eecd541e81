/*
 * Checks BaseSystem's day-change test and its handling of the server's version and data codes,
 * each test inside its own GameRun that is disposed at the end.
 */
using System;
using Xunit;

public class BaseSystemTests {
  [Fact]
  public void CheckDateComparesCalendarDaysShiftedByTheGivenHours() {
    using (new GameRun()) {
      // Before any last date is set, the check answers false.
      Assert.False(BaseSystem.CheckDate(new DateTime(2020, 1, 2), -4));
      BaseSystem.SetLastDateTime(new DateTime(2020, 1, 1, 3, 0, 0));
      // With -4 hours, the last date of Jan 1 03:00 shifts to Dec 31 23:00 and 05:00 shifts to Jan
      // 1 01:00, a new day. Likewise 03:30 becomes Dec 31 23:30, the same day, and Jan 2 03:59
      // becomes Jan 1 23:59, a new day.
      Assert.True(BaseSystem.CheckDate(new DateTime(2020, 1, 1, 5, 0, 0), -4));
      Assert.False(BaseSystem.CheckDate(new DateTime(2020, 1, 1, 3, 30, 0), -4));
      Assert.True(BaseSystem.CheckDate(new DateTime(2020, 1, 2, 3, 59, 0), -4));
      // Same day of the month but a later month or year still counts as a new day, so the whole
      // date is compared.
      Assert.True(BaseSystem.CheckDate(new DateTime(2020, 2, 1, 3, 0, 0), 0));
      Assert.True(BaseSystem.CheckDate(new DateTime(2021, 1, 1, 3, 0, 0), 0));
    }
  }

  [Fact]
  public void TheServerVersionCodeSetsReviewModeOrAVersionUp() {
    using (new GameRun()) {
      BaseSystem.SetVersion("20", "d1");
      Assert.True(BaseSystem.IsReviewState());
      // Code 20 sets review mode and does not ask for a version up, and codes 0 or a non-number do
      // not set review mode.
      Assert.False(BaseSystem.CheckVersionCode());
      BaseSystem.SetVersion("0", "d1");
      Assert.False(BaseSystem.IsReviewState());
      BaseSystem.SetVersion("x", "d1");
      Assert.False(BaseSystem.IsReviewState());
      Assert.False(BaseSystem.CheckVersionCode());
      BaseSystem.SetVersion("22", "d2");
      Assert.True(BaseSystem.CheckVersionCode());
      Assert.False(BaseSystem.IsReviewState());
      // CheckDataVersion is true for a code that differs from the last one the server sent ("d2")
      // and false for that same code.
      Assert.True(BaseSystem.CheckDataVersion("d1"));
      Assert.False(BaseSystem.CheckDataVersion("d2"));
      Game.Core.Net.ServerSettings.type = Game.Core.Net.ServerSettings.Type.STG;
      BaseSystem.SetVersion("20", "d1");
      Assert.False(BaseSystem.IsReviewState());
      // ServerSettings.type is shared static state, so it is put back to PRD once the STG case is
      // checked.
      Game.Core.Net.ServerSettings.type = Game.Core.Net.ServerSettings.Type.PRD;
      BaseSystem.SetVersion("21", "d1");
    }
  }
}
