public interface ILocalized
{
	string NameCode { get; set; }
	string DescCode { get; set; }
}
