/*
 * Drives DataAccess, which keeps diary entries in DiaryData.xml in isolated storage, through
 * adding, reading, updating and deleting. Add gives each entry a new Guid and saves it at once.
 * The tests pin down that lists come sorted by date, newest first, with a one-based Count, that an
 * unknown ID yields an empty entry, and that nothing is written while the file is missing.
 */
using System;
using System.IO.IsolatedStorage;
using MoodDiary.Entity;
using Xunit;

namespace MoodDiary.Tests {
  // Calls DataAccess as the phone pages do, each test from no DiaryData.xml in the store.
  public class DataAccessTests {
    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor's delete runs before every
    /// test.
    /// </summary>
    readonly DataAccess data = new DataAccess();

    public DataAccessTests() {
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        if (store.FileExists("DiaryData.xml")) store.DeleteFile("DiaryData.xml");
    }

    static bool DiaryFileExists() {
      using (var store = IsolatedStorageFile.GetUserStoreForApplication()) return store.FileExists("DiaryData.xml");
    }

    Diary Add(string date, string weather, string mood, string content) {
      var diary = new Diary { ID = Guid.NewGuid(), DateTime = DateTime.Parse(date), Weather = weather, Mood = mood, Content = content };
      data.AddDiary(diary);
      return diary;
    }

    [Fact]
    public void EntriesComeBackNewestFirstAndNumbered() {
      Add("2024-01-02", "晴", "开心", "一");
      Add("2024-03-05", "雨", "平静", "二");
      Add("2023-12-31", "雪", "想家", "三");

      var list = data.GetAllDiary();

      Assert.Equal(new[] { "二", "一", "三" }, list.ConvertAll(d => d.Content));
      // Count follows the sorted position from 1, so the entry added first comes second and gets
      // 2.
      Assert.Equal(new[] { 1, 2, 3 }, list.ConvertAll(d => d.Count));
      Assert.Equal(new DateTime(2024, 3, 5), list[0].DateTime);
      Assert.Equal(("雨", "平静"), (list[0].Weather, list[0].Mood));
    }

    [Fact]
    public void GetByIdFindsTheEntryOrGivesAnEmptyOne() {
      var first = Add("2024-01-02", "晴", "开心", "一");
      Add("2024-03-05", "雨", "平静", "二");

      var found = data.GetByID(first.ID);
      Assert.Equal((first.ID, first.DateTime, "晴", "开心", "一"), (found.ID, found.DateTime, found.Weather, found.Mood, found.Content));
      // An unknown ID gives a Diary whose ID is Guid.Empty, not null.
      Assert.Equal(Guid.Empty, data.GetByID(Guid.NewGuid()).ID);
    }

    [Fact]
    public void UpdateReplacesOnlyThatEntry() {
      var first = Add("2024-01-02", "晴", "开心", "一");
      var second = Add("2024-03-05", "雨", "平静", "二");

      data.UpdateDiary(new Diary { ID = first.ID, DateTime = new DateTime(2024, 6, 1), Weather = "", Mood = "难过", Content = "改" });

      var list = data.GetAllDiary();
      Assert.Equal(2, list.Count);
      // The changed entry moves to the front because its new date, 2024-06-01, is later than the
      // other entry's 2024-03-05. The empty Weather is kept as given.
      Assert.Equal((first.ID, new DateTime(2024, 6, 1), "", "难过", "改"), (list[0].ID, list[0].DateTime, list[0].Weather, list[0].Mood, list[0].Content));
      Assert.Equal((second.ID, "二"), (list[1].ID, list[1].Content));
    }

    [Fact]
    public void DeleteRemovesOnlyThatEntry() {
      var first = Add("2024-01-02", "晴", "开心", "一");
      var second = Add("2024-03-05", "雨", "平静", "二");

      data.DelDiary(second.ID);

      var list = data.GetAllDiary();
      Assert.Equal(first.ID, Assert.Single(list).ID);
      // The remaining entry was numbered 2 before the delete and is renumbered 1 after it.
      Assert.Equal(1, list[0].Count);
    }

    [Fact]
    public void WithoutAFileTheListIsEmptyAndNothingIsWritten() {
      Assert.Empty(data.GetAllDiary());
      // With no file present, updating and deleting unknown IDs must not create DiaryData.xml.
      data.UpdateDiary(new Diary { ID = Guid.NewGuid(), Content = "x" });
      data.DelDiary(Guid.NewGuid());
      Assert.False(DiaryFileExists());
    }
  }
}
