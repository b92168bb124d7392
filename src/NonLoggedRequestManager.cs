/*
 * Lazily creates one shared manager that keeps a TaskList of kid requests in a single file at a
 * fixed path. The list is read and written through FileManager, and EraseNonLoggedRequest deletes
 * the file when it exists.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;

public class NonLoggedRequestManager {
	static readonly object locker = new object();
	
	private static volatile NonLoggedRequestManager instance;
	
	private NonLoggedRequestManager()
	{		
	}
	
	public static NonLoggedRequestManager Instance
	{
		get
		{
			// Checked again inside the lock so two threads racing here create only one instance.
			if(instance == null)
			{
				lock(locker)
				{
					if(instance == null)
					{
						instance = new NonLoggedRequestManager();
					}
		        }
			}
			return instance;
		}
	}

    public void EraseNonLoggedRequest()
    {
        if (File.Exists(ConstantPath.PATH_REQUESTS_NOT_LOGGED_IN)) {
			File.Delete(ConstantPath.PATH_REQUESTS_NOT_LOGGED_IN);
		}
    }

	public TaskList GetNonLoggedInKidRequest()
	{
		return FileManager.DeserializeData<TaskList>(ConstantPath.PATH_REQUESTS_NOT_LOGGED_IN);
	}
	
	public void SetNonLoggedInKidRequest(TaskList data)
	{
		FileManager.SerializeData<TaskList>(data, ConstantPath.PATH_REQUESTS_NOT_LOGGED_IN);
	}
}
