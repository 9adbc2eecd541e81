/*
 * Shows one selectable field as a thumbnail. Setup keeps the given FieldDataParam and puts its
 * image sprite on the thumbnail, and getData returns that same object to whoever reads the
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FriendRaceMenu
{
	public class FieldDataParam
	{
        public Color    col;
		public int	iID;
		public int miStageID;
		public int miFieldType;
		public string mstName;	
		public int miElements;
		public Sprite image;
		public string colString;
	}
	
	public class FieldData : MonoBehaviour
	{
		[SerializeField]
		public Image thumbnail;

		private FieldDataParam	mFieldParam = new FieldDataParam();

		void Start()
		{
		
		}
		
		// Update is called once per frame
		void Update()
		{
		
		}

		public void Setup(FieldDataParam data)
		{
			// The param is a class, so the reference is stored, not a copy. Later changes by the
			// caller show up through getData.
			mFieldParam = data;
			thumbnail.sprite = mFieldParam.image;
		}

		public FieldDataParam getData()
		{
			return mFieldParam;
		}
	}
}
