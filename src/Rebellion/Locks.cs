/*
 * Shared lock objects for lock statements: four in ThreadLocks and one in ExtraLocks. Each is
 * static readonly, so it is created once and never reassigned.
 */
using System ;



using UnityEngine ;





namespace Rebellion

{

	public static class Locks

		{



			public static class ThreadLocks

				{

					public static readonly System.Object FirstLock = new System.Object() ;

					public static readonly System.Object SecondLock = new System.Object() ;



					public static readonly System.Object ThirdLock = new System.Object() ;



					public static readonly System.Object FourthLock = new System.Object() ;

				}



			public static class ExtraLocks

				{

					public static readonly System.Object SingleLock = new System.Object() ;

				}



		}





}
