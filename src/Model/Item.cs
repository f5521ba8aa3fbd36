/*
 * Holds one feed item's fields for data contract serialization. Each member's Order value, not
 * where it is declared, fixes the sequence in which members are written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Resources;

namespace EvsaVia.Model
{
    [DataContract]
    public class Item
    {
        #region Attachments

        [DataMember(Order = 1)]
        public List<Attachment> Attachments { get; set; }

        #endregion

        /// <summary>
        /// This member and CommentApiRss carry Orders 11 and 10, so they are written last even
        /// though they are declared near the top.
        /// </summary>
        [DataMember(Order = 11)]
        public string CommentApiPostUri { get; set; }

        [DataMember(Order = 10)]
        public string CommentApiRss { get; set; }

        #region Content

        [DataMember(Order = 2)]
        public string Comments { get; set; }

        [DataMember(Order = 3)]
        public string Content { get; set; }

        #endregion

        #region Description

        [DataMember(Order = 4)]
        public string Description { get; set; }

        #endregion

        #region Guid

        [DataMember(Order = 5)]
        public string Guid { get; set; }

        #endregion

        #region Id

        /// <summary>
        /// A System.Guid, separate from the string Guid member above; each is serialized on its
        /// own.
        /// </summary>
        [DataMember(Order = 6)]
        public System.Guid Id { get; set; }

        #endregion

        #region Link

        [DataMember(Order = 7)]
        public string Link { get; set; }

        #endregion

        #region OfflineContent

        [DataMember(Order = 8)]
        public string OfflineContent { get; set; }

        #endregion

        #region OfflineDescription

        [DataMember(Order = 9)]
        public string OfflineDescription { get; set; }


        #endregion

        public Item()
        {
            // Starts with an empty list so callers can add attachments without a null check.
            Attachments = new List<Attachment>();
        }

        /// <summary>
        /// Without a DataMember attribute, this lock object is left out of serialization.
        /// </summary>
        internal Object lockObject = new object();
    }
}
