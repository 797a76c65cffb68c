/*
 * Pairs an integer id with an array of texts; texts is null by default.
 */
namespace Diary
{
    public struct Properies
    {
        public int id { get; set; }
        public string[] texts { get; set; }
    }
}
