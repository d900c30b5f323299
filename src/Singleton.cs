/// <summary>
/// C#  the definition of a general singleton class
/// </summary>
public class Singleton<T> where T : new()
{
    
	private static T _instance;
	
	public static T Instance
	{
		get
		{
			// Created on first access and then reused.
			if(_instance == null) 
			{
				// init instance
				_instance = new T();
			}
			return _instance;
		}
	}

	/// <summary>The same instance, under the name some callers use.</summary>
	public static T Instance2 => Instance;
}
