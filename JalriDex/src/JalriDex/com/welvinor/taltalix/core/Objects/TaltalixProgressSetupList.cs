using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using JalriDex.com.welvinor.taltalix.core.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    /// <summary>
    /// Progress setup payload: transferring items, skipped items, a total count and a transfer
    /// type, all kept in the base jsonObject. SetTransferType takes the
    /// TRANSFER_TYPE_DATA_CLASSES_LIGHT or TRANSFER_TYPE_DATA_CLASSES_HEAVY value.
    /// </summary>
    public class TaltalixProgressSetupList : TaltalixReplicationObject
    {
        // consts for <see cref="#getTransferType()"/>
        public const int TRANSFER_TYPE_DATA_CLASSES_LIGHT = 0;
        public const int TRANSFER_TYPE_DATA_CLASSES_HEAVY = 1;

        private JArray dataListTransfering
        {
            get;
            set;
        }
        private JArray dataListSkipped
        {
            get;
            set;
        }

        public TaltalixProgressSetupList(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_PROGRESS_SETUP)
        {
        }

        /// <summary>
        /// The new JArrays have no parent, so the JObject holds them by reference. Later Add calls
        /// therefore change the serialized payload directly.
        /// </summary>
        public TaltalixProgressSetupList()
            : base(new JObject(), JalriDexConstants.DATATYPE_PROGRESS_SETUP)
        {
            dataListTransfering = new JArray();
            dataListSkipped = new JArray();

            jsonObject[JalriDexConstants.PROGRESS_SETUP_KEY_LIST] = dataListTransfering;
            jsonObject[JalriDexConstants.PROGRESS_SETUP_KEY_LIST_SKIPPED] = dataListSkipped;
        }

        /// <summary>
        /// Needs an instance built with the parameterless constructor, which creates the list.
        /// Bytes always start at 0.
        /// </summary>
        public void AddTransferringItem(string dataName, int dataType, int count)
        {
            JObject newItem = new JObject();
            newItem[TaltalixClassDefinitions.CLASS_DEFINITION_KEY_LABEL] = dataName;
            newItem[TaltalixClassDefinitions.CLASS_DEFINITION_KEY_TYPE] = dataType;
            newItem[JalriDexConstants.DATA_COUNT_KEY] = count;
            newItem[JalriDexConstants.DATA_BYTES_KEY] = 0;

            dataListTransfering.Add(newItem);
        }

        public void AddSkippedItem(string dataName, int dataType, int count)
        {
            JObject newItem = new JObject();
            newItem[TaltalixClassDefinitions.CLASS_DEFINITION_KEY_LABEL] = dataName;
            newItem[TaltalixClassDefinitions.CLASS_DEFINITION_KEY_TYPE] = dataType;
            newItem[JalriDexConstants.DATA_COUNT_KEY] = count;
            newItem[JalriDexConstants.DATA_BYTES_KEY] = 0;

            dataListSkipped.Add(newItem);
        }

        /// <summary>
        /// Sets the total rather than adding to it; a second call replaces the first value.
        /// </summary>
        public void AddTotalCount(int count)
        {
            jsonObject[JalriDexConstants.DATA_COUNT_KEY] = count;
        }

        public void SetTransferType(int type)
        {
            this.jsonObject[JalriDexConstants.PROGRESS_SETUP_KEY_TRANSFER_TYPE] = type;
        }

        public int getTotalCount()
        {
            // The explicit cast throws if no total was ever set.
            return (Int32)jsonObject.GetValue(JalriDexConstants.DATA_COUNT_KEY);
        }

        public int getTransferType()
        {
            return (Int32)jsonObject.GetValue(JalriDexConstants.PROGRESS_SETUP_KEY_TRANSFER_TYPE);
        }

        /// <summary>
        /// Every entry must be a JObject or the cast throws. The items wrap the stored JObjects,
        /// not copies.
        /// </summary>
        public List<TaltalixProgressSetupItem> getDataList()
        {
            var dataList = (JArray)jsonObject.GetValue(JalriDexConstants.PROGRESS_SETUP_KEY_LIST);

            IEnumerator<JToken> tokenEnum = dataList.GetEnumerator();
            var items = new List<TaltalixProgressSetupItem>();

            while (tokenEnum.MoveNext())
            {
                var itemObject = (JObject)tokenEnum.Current;
                items.Add(new TaltalixProgressSetupItem(itemObject));
            }

            return items;
        }

        /// <summary>
        /// Returns the raw skipped tokens, not TaltalixProgressSetupItem wrappers.
        /// </summary>
        public Array getSkippedDataList()
        {
            return System.Linq.Enumerable.ToArray((JArray)jsonObject.GetValue(JalriDexConstants.PROGRESS_SETUP_KEY_LIST_SKIPPED));
        }

        public override string ToString()
        {
            // Compact single-line JSON.
            return jsonObject.ToString(Formatting.None);
        }


    }
}
