/*
 * Unity property attribute for fields only, carrying a text string that an inspector drawer can
 * read.
 */
using UnityEngine;



using System ;



namespace Rebellion

{



	[AttributeUsage(AttributeTargets.Field)]

	public class InspectorTextAttribute:PropertyAttribute

	{

		public string Text ;



		public InspectorTextAttribute(string text)

		{

			this.Text = text ;

		}

	}





}
