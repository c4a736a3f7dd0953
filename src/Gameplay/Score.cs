/*
 * Keeps a ten-entry high-score table sorted from highest to lowest. AddScore overwrites the last
 * entry and bubble sorts it into place, and SaveCurrentScores adds each signed-in gamer's current
 * score.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace ValtaRa.Gameplay
{
	public struct PlayerScore
	{
		public string Name;
		public int Score;

		public PlayerScore(string name, int score)
		{
			this.Name = name;
			this.Score = score;
		}
	}

	public static class Scores
	{
		/// <summary>
		/// AddScore and bubbleSort index up to slot 9, so an array passed to SetScores must hold at
		/// least ten entries.
		/// </summary>
		static PlayerScore[] playerScores;

		public static int Count { get; set; }

		static Scores()
		{
			playerScores = new PlayerScore[10];
			Count = 0;
		}

		public static void SetScores(PlayerScore[] scores)
		{
			playerScores = scores;
		}

		public static PlayerScore[] GetScores()
		{
			return playerScores;
		}

		public static void SaveCurrentScores()
		{

			foreach(SignedInGamer gamer in SignedInGamer.SignedInGamers)
			{
				AddScore(gamer.Gamertag, DataMgr.CurrentScores[(int)gamer.PlayerIndex]);
			}
		}

		public static void AddScore(string playerName, int score)
		{
			// A score equal to the lowest entry still replaces it.
			if(score < playerScores[9].Score) return;
			playerScores[9].Name = playerName;
			playerScores[9].Score = score;
			bubbleSort();
		}

		/// <summary>
		/// SLOW SLOW SLOW. Key is big O (n squared) notation
		/// O(n^2)
		/// </summary>
		private static void bubbleSort()
		{ 
			bool swapped;
			int passes = 0;
			PlayerScore temp;
			do
			{
				swapped = false;
				// Only slot 9 is new, and it climbs one slot per pass, so a new top score takes
				// nine swapping passes plus one empty pass.
				for(int i = 0; i < 9 - passes; i++)
					if(playerScores[i].Score < playerScores[i+1].Score)
					{
						swapped = true;
						temp = playerScores[i];
						playerScores[i] = playerScores[i+1];
						playerScores[i+1] = temp;
					}
				passes++;
			} while(swapped);
		}
	}
}
