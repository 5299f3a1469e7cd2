/*
 * A console entry point passing all its arguments to ProjectConverter.ConvertProject.
 */
namespace ProjectConvert
{
	public class Program
	{
		public static void Main(string[] args)
		{
			ProjectConverter.ConvertProject(args);
		}
	}
}
