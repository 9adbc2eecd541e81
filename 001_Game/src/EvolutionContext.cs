using System.Collections.Generic;
using Game.Core.Net;

/// <summary>
/// Process-wide holder of one evolution: the farm fills it with Set before changing to the
/// evolution scene, which reads it; the farm reads it again on its return for the exp and rank-up.
/// </summary>
public class EvolutionContext
{
    private static EvolutionContext instance = null;

    public int characterId { get; private set; }
    public int evolutionCharacterId { get; private set; }
    public List<int> evolutionItemIds { get; private set; } = new List<int>();
    public CharacterRankUpResponse response { get; private set; }
    public bool isExpAcquisition { get; private set; }

    public static EvolutionContext GetInstance()
    {
        if (instance == null)
        {
            instance = new EvolutionContext();
        }
        return instance;
    }

    public void Set(int characterId, int evolutionCharacterId, List<int> evolutionItemIds, CharacterRankUpResponse response, bool isExpAcquisition)
    {
        this.characterId = characterId;
        this.evolutionCharacterId = evolutionCharacterId;
        this.evolutionItemIds = evolutionItemIds ?? new List<int>();
        this.response = response;
        this.isExpAcquisition = isExpAcquisition;
    }
}
