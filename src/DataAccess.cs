/*
 * Stores diary entries in one XML file, DiaryData.xml, in the application's isolated storage. The
 * file has a MoodDiary root with one Diary element per entry, holding ID, Mood, DateTime, Weather
 * and Content child elements. GetAllDiary and GetByID parse that file. AddDiary, DelDiary and
 * UpdateDiary each read the whole list through GetAllDiary, delete the file and write it anew from
 * the list. Each call opens its own store and streams, so nothing is kept between calls, and
 * elements are read by name, so their order within a Diary does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Linq;

namespace MoodDiary
{
    public class DataAccess
    {
        /// <summary>
        /// 获取全部日志
        /// </summary>
        /// <returns></returns>
        public List<MoodDiary.Entity.Diary> GetAllDiary() {
            // Stays empty when the file does not exist, so callers get an empty list rather than
            // null.
            List<MoodDiary.Entity.Diary> list = new List<MoodDiary.Entity.Diary>();
            using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication()) {
                if (userFile.FileExists("DiaryData.xml"))
                {
                    using (IsolatedStorageFileStream readStream = userFile.OpenFile("DiaryData.xml", FileMode.Open, FileAccess.Read))
                    {
                        XElement xml = XElement.Load(readStream);
                        // Sorted newest first by parsing each DateTime element; a missing element
                        // or an unparseable date throws here. Descendants matches Diary elements
                        // at any depth below the root.
                        var diarys = xml.Descendants("Diary").OrderByDescending(diary => DateTime.Parse(diary.Element("DateTime").Value));
                        foreach(XElement diaryTemp in diarys)
                        {
                            // Count is the 1-based position in this sorted order: the newest entry
                            // gets 1 and the third newest gets 3. It is computed on every read and
                            // never written to the file.
                            list.Add(new MoodDiary.Entity.Diary() {
                                Count = list.Count + 1,
                                ID = Guid.Parse(diaryTemp.Element("ID").Value),
                                Mood = diaryTemp.Element("Mood").Value,
                                Content = diaryTemp.Element("Content").Value,
                                DateTime = DateTime.Parse(diaryTemp.Element("DateTime").Value),
                                Weather = diaryTemp.Element("Weather").Value
                            });
                        }
                    }
                }
                
            }
            return list;
        }

        /// <summary>
        /// 根据ID获取指定日志
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public MoodDiary.Entity.Diary GetByID(Guid guid) {
            // Returned as it is when the file is absent or no ID matches, so the caller gets a
            // Diary with default values instead of null.
            MoodDiary.Entity.Diary diary = new MoodDiary.Entity.Diary();
            using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userFile.FileExists("DiaryData.xml"))
                {
                    using (IsolatedStorageFileStream readStream = userFile.OpenFile("DiaryData.xml", FileMode.Open, FileAccess.Read))
                    {
                        XElement xml = XElement.Load(readStream);
                        // Compares the stored text with guid.ToString(). This matches because the
                        // writers below store IDs as XElement content built from a Guid, which is
                        // written in that same hyphenated form.
                        var diarys = from diaryTemp in xml.Descendants("Diary") where diaryTemp.Element("ID").Value == guid.ToString() select diaryTemp;
                        // If several elements share the ID, each overwrites the fields in turn and
                        // the last one in the file wins.
                        foreach (XElement diaryTemp in diarys)
                        {
                            diary.ID = guid;
                            diary.Mood = diaryTemp.Element("Mood").Value;
                            diary.DateTime = DateTime.Parse(diaryTemp.Element("DateTime").Value);
                            diary.Content = diaryTemp.Element("Content").Value;
                            diary.Weather = diaryTemp.Element("Weather").Value;
                        }

                    }
                }

            }
            return diary;
        }
        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="diary"></param>
        public void AddDiary(MoodDiary.Entity.Diary diary) {
            using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
            { 
                if (userFile.FileExists("DiaryData.xml"))
                {
                    // GetAllDiary opens, reads and closes the file itself, so the read is finished
                    // before the DeleteFile below. The list comes back sorted newest first, and
                    // the new entry is appended at its end.
                    var diarys = GetAllDiary();
                    diarys.Add(diary);

                    // The file is deleted and created again with FileMode.Create, then every entry
                    // in the list is written. File order is list order, which GetAllDiary sorts
                    // again on reading anyway.
                    userFile.DeleteFile("DiaryData.xml");
                    using (IsolatedStorageFileStream writeStream =userFile.OpenFile("DiaryData.xml",FileMode.Create,FileAccess.Write))
                    {
                        XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("MoodDiary"));
                        foreach (MoodDiary.Entity.Diary diaryTemp in diarys)
                        {
                            // DateTime goes in as XElement content, which writes it in XML date
                            // format that DateTime.Parse in GetAllDiary reads back. Count is not
                            // stored.
                            xdoc.Element("MoodDiary").Add(new XElement("Diary", new XElement("ID", diaryTemp.ID),
                                                                                new XElement("Mood", diaryTemp.Mood),
                                                                                new XElement("DateTime", diaryTemp.DateTime),
                                                                                new XElement("Weather", diaryTemp.Weather),
                                                                                new XElement("Content", diaryTemp.Content)));
                        }
                        xdoc.Save(writeStream);
                    }

                }
                else {
                    // First entry: the file is created holding just the root and this one Diary
                    // element.
                    using (IsolatedStorageFileStream writeStream = userFile.OpenFile("DiaryData.xml", FileMode.Create, FileAccess.Write))
                    {
                        XElement xele = new XElement("MoodDiary", new XElement("Diary", new XElement("ID", diary.ID),
                                                                                new XElement("Mood", diary.Mood),
                                                                                new XElement("DateTime", diary.DateTime),
                                                                                new XElement("Weather", diary.Weather),
                                                                                new XElement("Content", diary.Content)));
                        XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), xele);
                        xdoc.Save(writeStream);
                    }
                }
            }
        }
        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="guid"></param>
        public void DelDiary(Guid guid)
        {
            using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // With no file there is nothing to delete, and the call does nothing.
                if (userFile.FileExists("DiaryData.xml"))
                {
                    var diarys = GetAllDiary();
                    var tempdiarys=new List<MoodDiary.Entity.Diary>();
                    // Keeps every entry whose ID differs, so all entries with the given ID are
                    // removed, and an unknown ID rewrites the file unchanged.
                    for (int i = 0; i < diarys.Count; i++)
                    {
                        if (diarys[i].ID != guid) {
                            tempdiarys.Add(diarys[i]);
                        }
                    }

                    userFile.DeleteFile("DiaryData.xml");
                    using (IsolatedStorageFileStream writeStream = userFile.OpenFile("DiaryData.xml", FileMode.Create, FileAccess.Write))
                    {
                        XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("MoodDiary"));
                        foreach (MoodDiary.Entity.Diary diaryTemp in tempdiarys)
                        {
                            xdoc.Element("MoodDiary").Add(new XElement("Diary", new XElement("ID", diaryTemp.ID),
                                                                                new XElement("Mood", diaryTemp.Mood),
                                                                                new XElement("DateTime", diaryTemp.DateTime),
                                                                                new XElement("Weather", diaryTemp.Weather),
                                                                                new XElement("Content", diaryTemp.Content)));
                        }
                        xdoc.Save(writeStream);
                    }

                }
            }
        }

        /// <summary>
        /// 修改日志
        /// </summary>
        /// <param name="diary"></param>
        public void UpdateDiary(MoodDiary.Entity.Diary diary) {
            using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // With no file the update is dropped without creating one.
                if (userFile.FileExists("DiaryData.xml"))
                {
                    var diarys = GetAllDiary();
                    userFile.DeleteFile("DiaryData.xml");
                    using (IsolatedStorageFileStream writeStream = userFile.OpenFile("DiaryData.xml", FileMode.Create, FileAccess.Write))
                    {
                        XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("MoodDiary"));
                        foreach (MoodDiary.Entity.Diary diaryTemp in diarys){
                            // Each entry whose ID matches is written from the passed diary
                            // instead. If none matches, nothing is added and the file is rewritten
                            // with the same entries.
                            if (diaryTemp.ID == diary.ID)
                            {
                                xdoc.Element("MoodDiary").Add(new XElement("Diary", new XElement("ID", diary.ID),
                                                                                    new XElement("Mood", diary.Mood),
                                                                                    new XElement("DateTime", diary.DateTime),
                                                                                    new XElement("Weather", diary.Weather),
                                                                                    new XElement("Content", diary.Content)));
                            }
                            else
                            {
                                xdoc.Element("MoodDiary").Add(new XElement("Diary", new XElement("ID", diaryTemp.ID),
                                                                                        new XElement("Mood", diaryTemp.Mood),
                                                                                        new XElement("DateTime", diaryTemp.DateTime),
                                                                                        new XElement("Weather", diaryTemp.Weather),
                                                                                        new XElement("Content", diaryTemp.Content)));
                            }
                        }
                        xdoc.Save(writeStream);
                    }

                }
            }
        }
    }
}
