/*
 * Holds a level's data, which includes budget, required stars, start and end points and serialized
 * collectible positions. It also tracks the stars and parachutes spawned for it. CreateLevel
 * registers box colliders as level bounds and spawns collectibles through AddStar and
 * AddParachute, which feed the lists behind starsAvailable. Play and editor code then call
 * CollectStar, SpendBudget and the string and percentage helpers to drive the statistics panel.
 * ResetRails and ResetCollectibleObjects return spending and collection counters to zero between
 * attempts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rollercoaster
{
	public class Level : MonoBehaviour 
	{
        //Stores all level data

        //Variables saved in the level package
        public int budget;
        public int starsRequired;

        //Variables specific for the editor
		[HideInInspector]
		public GameObject starPrefab;
        [HideInInspector]
        public int idx;
        /// <summary>
        /// Lower edge of the editor grid, used as-is by SetupGrid.
        /// </summary>
        public float limitGridDown;
        [HideInInspector]
        public GameObject prefabContainer;
        [HideInInspector]
        public GameObject parachutePrefab;

		//Private variables
        private int starsCollected;
        private int budgetSpent;
        /// <summary>
        /// Found only in Init when the container is created; if prefabContainer is already
        /// assigned, this stays null and SpendBudget skips the UI update.
        /// </summary>
        private RCElementsScrollView piecesList;

        //Items specific for the editor
        [SerializeField]
        [HideInInspector]
        public LevelEditingSerialized editingSerialized;

        //The price in budget for each piece
        public int costBasicRail = 10;

        //Grid limits prop
        [Space(10f)]
        public float limitGridOverStartEndPoints = 10f;

		private List<CollectibleParachute> parachutes = new List<CollectibleParachute>();
		private List<CollectibleStar> stars = new List<CollectibleStar>();

		//Accessors
		public Vector3 startPosition
		{
			get { return editingSerialized.startPosition; }
		}
		public Vector3 endPosition
		{
			get { return editingSerialized.endPosition; }
		}

		/// <summary>
		/// Counts spawned stars, not entries in editingSerialized.starsPositions, so it is zero
		/// until CreateLevel or AddStar has run.
		/// </summary>
		public int starsAvailable
		{
			get { return stars.Count; }
		}

		void Awake () 
		{
            Init();
		}
		
		void Update()
        {
        }

        public void Init()
        {
            if (prefabContainer == null)
            {
                //Container for the pieces placed by the user. This is filled with pieces when entering level editor (EnterLevelEditor)
                prefabContainer = new GameObject("CONTAINER");
                prefabContainer.transform.parent = this.transform;

                piecesList = FindObjectOfType<RCElementsScrollView>();
            }
        }

		//Get biggest Y position from objects in level
		public float MaxYObject()
		{
			// Starting from 0 means the result is never negative: if every object sits below y =
			// 0, this returns 0.
			float maxY = 0;
			var stars = editingSerialized.starsPositions;
			for(int i = 0; i < stars.Length;i++)
			{
				if(stars[i].y > maxY)
					maxY = stars[i].y;
			}

			var parachutes = editingSerialized.parachutesPositions;
			for(int i = 0; i < parachutes.Length;i++)
			{
				if(parachutes[i].y > maxY)
					maxY = parachutes[i].y;
			}

			if(startPosition.y > maxY)
				maxY = startPosition.y;
			if(endPosition.y > maxY)
				maxY = endPosition.y;

			return maxY;
		}

		public void AddStar(CollectibleStar cs)
		{
			stars.Add(cs);
			// The star gets a reference to this level; CollectStar is the counter it can update.
			cs.Initialize(this);			
		}

		public void DestroyStar(CollectibleStar cs)
		{			
			stars.Remove(cs);
		}

		public void AddParachute(CollectibleParachute cp)
		{
			parachutes.Add(cp);
			cp.Initialize(this);	
		}

		public void DestroyParachute(CollectibleParachute cp)
		{
			parachutes.Remove(cp);
		}

		public void AddOccluders(PathsManager pm, Transform tr)
		{
			if(pm == null)
				return;

			// Every transform in the hierarchy with a BoxCollider is registered as a level bound
			// and retagged "Ground".
			BoxCollider boxOccl = tr.GetComponent<BoxCollider>();	
			if(boxOccl!= null)
			{
				pm.AddLevelBound(boxOccl);			
				boxOccl.gameObject.tag = "Ground";
			}			

			MeshRenderer mRendr = tr.GetComponent<MeshRenderer>();
			if(mRendr != null)
			{
				mRendr.receiveShadows = false;
				// Meshes here cast shadows but do not receive them.
				mRendr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}

			// Recurses over all descendants, so nested colliders and renderers are handled too.
			foreach (Transform child in tr)
			{
				AddOccluders(pm, child);
			}
		}		

		//This is called once in the level editor when creating an empty level 
		//(either a new one or when choose to edit an already existing level)
		public void CreateLevel(PathsManager pm)
        {
			AddOccluders(pm, this.transform);

			for (int i = 0; i < editingSerialized.starsPositions.Length; i++)
            {
				Vector3 pos = editingSerialized.starsPositions[i];
				// Stars are spawned at z = -0.5, the same depth SetStarsZPosition uses while
				// editing.
				pos.z = -0.5f;
                GameObject starGo = Instantiate(starPrefab, pos, Quaternion.identity);
                starGo.transform.parent = this.transform;
                // Names come out as the prefab name plus "_" and the index, for example a prefab
                // named Star gives Star_0, Star_1.
                starGo.name = starPrefab.name + "_" + i;
                CollectibleStar star = starGo.GetComponent<CollectibleStar>();
				AddStar(star);
            }

			for(int i = 0; i < editingSerialized.parachutesPositions.Length; i++)
			{
				GameObject parachuteGo = Instantiate(parachutePrefab, editingSerialized.parachutesPositions[i], Quaternion.identity);
				parachuteGo.transform.parent = this.transform;
				parachuteGo.name = parachutePrefab.name + "_" + i;
				CollectibleParachute parachute = parachuteGo.GetComponent<CollectibleParachute>();
				AddParachute(parachute);
			}
        }

        //Called when exiting LevelEditor
        public void ResetRails(SpecialPiecePlacing piecePlacing)
        {
            // Destroy is deferred by Unity to the end of the frame, so the old pieces still exist
            // while the start and end pieces are added below.
            foreach (Transform child in prefabContainer.transform)
                Destroy(child.gameObject);
            //Initialize with Start and End pieces
            PlaceStartEndRollercoaster(piecePlacing);
            budgetSpent = 0;
            starsCollected = 0;
        }

        public void PlaceStartEndRollercoaster(SpecialPiecePlacing piecePlacing)
        {
            //Start
			SerializableSpecialPiece prefabPiece = (SerializableSpecialPiece)Resources.Load("SpecialPieces/Start", typeof(SerializableSpecialPiece));
            // The Start piece is placed at the serialized start position with false and a fixed
            // 2000 by 2000 rectangle centred on the origin; the End piece below is placed the same
            // way.
            piecePlacing.AddPieceToLevel(prefabPiece, startPosition, false, new Rect(-1000, -1000, 2000, 2000));
			//End
			prefabPiece = (SerializableSpecialPiece)Resources.Load("SpecialPieces/End", typeof(SerializableSpecialPiece));
            piecePlacing.AddPieceToLevel(prefabPiece, endPosition, false, new Rect(-1000, -1000, 2000, 2000));
        }

        public  Rect SetupGrid(GridRender gridRender)
        {
            // Worked example: start x 0, end x 50, highest object y 12, limitGridDown -5 give
            // limitX 58, backX -1, topY 22 and the rect (-1, -5, 59, 27).
            float limitX = endPosition.x + 8f;
            float backX = startPosition.x - 1f;
            float topY =  MaxYObject() + limitGridOverStartEndPoints;
            float backY = limitGridDown;

            gridRender.SetupGrid(limitX, backX, topY, backY);

            return new Rect(backX, backY, (limitX - backX), (topY - backY));
        }

		public void SetStarsZPosition(bool isEditing)
		{
			var starsIter = stars.GetEnumerator();
			while(starsIter.MoveNext())
			{
				CollectibleStar star = starsIter.Current;
				Vector3 pos = star.transform.position;
				if(isEditing)
					pos.z = -0.5f;
				else
					pos.z = 0.0f;
				star.transform.position = pos;
			}
		}

        #region Background

        private void CreateBackGround()
        {
            CreateFirstBackground();
            CreateSecondBackground();
            CreateSky();
        }

        private void CreateSky()
        {
        }

        private void CreateFirstBackground()
        {
        }

        private void CreateSecondBackground()
        {
        }
		#endregion

        #region Collectibles

        public void ResetCollectibleObjects()
        {
            starsCollected = 0;
            // Resets each star and makes it active again; parachutes are reset but not
            // re-activated here.
            StarsVisibility(true, true);

            if (parachutes != null)
            {
                foreach (CollectibleParachute parachute in parachutes)
                {
                    parachute.Reset();
                }
            }
        }

        public void CollectStar()
        {
            starsCollected += 1;
            // The last-star sound plays only on the exact count; any further calls past that play
            // the normal sound.
            if (starsCollected == starsAvailable)
            {
                GuiSfx.PlayLastStarCollectedSfx();
            }
            else
            {
                GuiSfx.PlayStarCollectedSfx(-1);
            }
        }

        public int StarsCollected()
        {
            return starsCollected;
        }

        private void StarsVisibility(bool visible, bool resetStatus)
        {
            if (stars != null)
            {
                foreach (CollectibleStar star in stars)
                {
                    if (resetStatus)
                    {
                        star.Reset();
                    }

                    star.gameObject.SetActive(visible);
                }
            }
        }

        //Required for the statistics panel
        public string StarsCollectedToString()
        {
            return starsCollected.ToString() + " / " + starsAvailable.ToString();
        }

        //Required for the statistics panel
        public float StarsCollectedBarPercentage()
        {
            // Float division, so with no stars 0/0 gives NaN rather than throwing.
            return (float)starsCollected / starsAvailable;
        }

        #endregion

        public void SpendBudget(int b)
        {
            budgetSpent += b;

            if (piecesList != null)
            {
                // The list is told the remaining budget, for example budget 100 and 30 spent gives
                // 70.
                piecesList.UpdatePieceForBudget(budget - budgetSpent);
            }
        }

		/// <summary>
		/// temporaryCost lets callers preview a piece's cost without committing it through
		/// SpendBudget.
		/// </summary>
		public int BudgetSpent(int temporaryCost = 0)
		{
            return (budgetSpent + temporaryCost);
		}

		//Required for the statistics panel
		public string BudgetRemainingToString(int temporaryCost = 0)
		{
            return (budget - budgetSpent - temporaryCost).ToString() + " / " + budget.ToString();
		}

        //Required for the statistics panel
        public float BudgetRemainingPercentage(int temporaryCost = 0)
		{
            // Example: budget 100, spent 30, preview 20 gives 1 - 0.5 = 0.5; going over budget is
            // clamped to 0.
            return Mathf.Clamp01(1f - (float)(budgetSpent + temporaryCost) / budget);
		}
    }

	/// <summary>
	/// Serialized editor data for a level, holding the stored solution steps, the hint order and
	/// the positions of collectibles and end points.
	/// </summary>
	[System.Serializable]
	public class LevelEditingSerialized
	{
        //Stores information specific for the level Editor, like solution, collectibles, etc...

		[System.Serializable]
		public class StepSolution
		{
			public int pathID;
			public Vector3 startPosition, endPosition;
			public string namePrefab;
			public bool reverse;
		};

		/// <summary>
		/// Each step records a path id, its endpoints, the prefab name and a reverse flag.
		/// </summary>
		public StepSolution[] solution;
        public int[] solutionOrderHint;
        public Vector3[] starsPositions;
        public Vector3[] parachutesPositions;
        public Vector3 startPosition = Vector3.zero, endPosition = Vector3.zero;
    }
}
