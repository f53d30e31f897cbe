/*
 * Holds a fixed set of ten button assignments created with IDs 1 to 10, so each starts on its
 * default function. They are exposed by zero-based index and by enumeration. LeftClickKeyCount
 * counts the buttons mapped to left click.
 */
using System.Collections;
using System.Collections.Generic;

namespace App
{
	public class MouseKeys : IEnumerable<MouseKeyold>
	{
		private const int MouseKeyCount = 10;
		private MouseKeyold[] mouseKeys;

		public MouseKeys()
		{
			mouseKeys = new MouseKeyold[MouseKeyCount];
			for (int i = 0; i < MouseKeyCount; i++)
			{
				mouseKeys[i] = new MouseKeyold(i + 1);
			}
		}

		public MouseKeyold this[int index]
		{
			get
			{
				// An index of 10 or more returns null.
				if (index < mouseKeys.Length)
				{
					return mouseKeys[index];
				}
				else return null;
			}
		}

		public int Length
		{
			get
			{
				return mouseKeys.Length;
			}
		}

		public IEnumerator<MouseKeyold> GetEnumerator()
		{
			foreach (var item in mouseKeys)
			{
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int LeftClickKeyCount(out int KeyIndex)
		{
			int i = 0;
			KeyIndex = -1;
			for (int j = 0; j < MouseKeyCount; j++)
			{
				if (mouseKeys[j].Function == MouseKeyTypes.Mouse && mouseKeys[j].StandardMouseKey == StandardMouseKeyTypes.LeftClick)
				{
					i++;
					// KeyIndex keeps the first matching index; it stays -1 when no button is a
					// left click.
					KeyIndex = KeyIndex == -1 ? j : KeyIndex;
				}
			}
			return i;
		}
	}
}
