/*
 * Pairs a test id with integer progress; Json.NET maps them to "id" and "progress".
 */
using System;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Session.Test
{
    public class TestProgress
    {
        [JsonProperty("id")]
        public string TestId { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }
    }
}
