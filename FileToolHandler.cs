/*
 * Reads image files from a root location through two interchangeable backends: a local folder and
 * YaDiskStorage remote storage. Callers set the root with SetRootDirectory, list a subfolder
 * filtered by extension, then read each returned path. Listed paths have the root text removed, so
 * they can be passed back relative to the same root.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.Utility;
using PelraTro.SelteVelCore.Common.Lib;
using Storage.Core;
using Storage.Core.YaDisk;

public abstract class FileToolHandler 
{
	protected string rootDirectory;
	
	/// <summary>
	/// searchPatten holds extensions with their leading dot, such as ".png". Matching is an exact,
	/// case-sensitive array lookup, so ".PNG" files are skipped.
	/// </summary>
	public abstract Task<string[]> GetAllFilesNamesInDirectory(string subPathToImages, string[] searchPatten);
	public abstract Task<byte[]> ReadFileBytes(string subPathToFile);


	public virtual void SetRootDirectory(string rootDirectory)
	{
		this.rootDirectory = rootDirectory;
	}
}

public class LocalDiskFileToolHandler : FileToolHandler
{
	public override async Task<string[]> GetAllFilesNamesInDirectory(string subPathToImages, string[] searchPatten)
	{
		// Only the top folder is scanned. With root C:\data, the file C:\data\img\a.png comes back
		// as \img\a.png, because every occurrence of the root text is removed.
		return new DirectoryInfo(Path.Combine(rootDirectory, subPathToImages))
		       .EnumerateFiles("*.*", SearchOption.TopDirectoryOnly)
		       .Where(x => searchPatten.Contains(x.Extension))
		       .Select(x => x?.FullName.Replace(rootDirectory, "")).ToArray();
	}

	public override async Task<byte[]> ReadFileBytes(string subPathToFile)
	{
		// A leading separator makes the path rooted, and Path.Combine would then drop
		// rootDirectory, so the separator is trimmed first.
		if (subPathToFile.IndexOf('\\') == 0 || subPathToFile.IndexOf('/') == 0)
		{
			subPathToFile = subPathToFile.Remove(0, 1);
		}
		return await FileUtility.ReadFileBytesAsync(Path.Combine(rootDirectory, subPathToFile));
	}
}

public class YandexDiskFileToolHandler : FileToolHandler
{
	public YandexDiskFileToolHandler()
	{
		// BASE_ADDRESS is static, so constructing any handler changes it for every YaDiskStorage.
		// It keeps its old value when no URL is configured.
		YaDiskStorage.BASE_ADDRESS = FileExtension.NetworkValues.YaDiskApiUrl ?? YaDiskStorage.BASE_ADDRESS;
	}

	public override async Task<string[]> GetAllFilesNamesInDirectory(string subPathToImages, string[] searchPatten)
	{
		subPathToImages = subPathToImages.Replace("\\", "/");
		
		var storage = new YaDiskStorage(rootDirectory);
		var folder = await storage.GetItem("/" + subPathToImages);
		var filesInFolder = await folder.GetItems();
        
		return filesInFolder.Where(x => searchPatten.Contains(Path.GetExtension(x.Name))).Select(x =>
			{
				return x?.Path.Replace(rootDirectory, "");
			}).ToArray();
	}

	public override async Task<byte[]> ReadFileBytes(string subPathToFile)
	{
		var storage = new YaDiskStorage(rootDirectory);
		var file = await storage.GetItem(subPathToFile);
		return await file.Read();
	}

}
