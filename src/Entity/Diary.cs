/*
 * A plain data holder for one diary entry: identifier, weather, mood, date, content and a record
 * count. Each value is a private field behind a get/set property that does no validation.
 */
using System;

namespace MoodDiary.Entity
{
    public class Diary
    {
        /// <summary>
        /// Holds the default Guid until it is assigned.
        /// </summary>
        private Guid id;
        /// <summary>
        /// 标识
        /// </summary>
        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }

        private string weather;
        /// <summary>
        /// 天气
        /// </summary>
        public string Weather
        {
            get { return weather; }
            set { weather = value; }
        }

        private string mood;
        /// <summary>
        /// 心情
        /// </summary>
        public string Mood
        {
            get { return mood; }
            set { mood = value; }
        }

        /// <summary>
        /// Stores a full DateTime, including a time part; DiaryDetail displays only the year, month
        /// and day.
        /// </summary>
        private DateTime dateTime;
        /// <summary>
        /// 日期(年月日)
        /// </summary>
        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; }
        }

        private string content;
        /// <summary>
        /// 内容
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// Starts at 0, and nothing in this class sets it or ties it to the other fields.
        /// </summary>
        private int count;
        /// <summary>
        /// 记录数
        /// </summary>
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
    }
}
