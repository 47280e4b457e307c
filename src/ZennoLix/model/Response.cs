/*
 * Holds a result list: a Response carries ResponseRow entries, each recording an action id,
 * display and file names, a success flag and details.
 */
using Nancy;using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ZennoLix
{
    /// <summary>
    /// Response object.
    /// </summary>
    public class Response
    {
        public Response()
        {
            // A new Response starts with an empty list, so rows can be added at once.
            ResponseRows = new List<ResponseRow>();
        }
        public List<ResponseRow> ResponseRows { get; set; }
    }

    public class ResponseRow
    {
        /// <summary>
        /// Leaves ActionId 0, strings null and Success false.
        /// </summary>
        public ResponseRow()
        {
        }
        public ResponseRow(int actionId, string displayName, string fileName)
        {
            ActionId = actionId;
            DisplayName = displayName;
            FileName = fileName;
        }
        /// <summary>
        /// Private, so it is set only through the three-argument constructor.
        /// </summary>
        private int ActionId { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public bool Success { get; set; }
        public string Details { get; set; }
    }
}
