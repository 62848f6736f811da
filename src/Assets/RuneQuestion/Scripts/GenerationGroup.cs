// Seed offsets for LevelGenerator.StabilizeGeneration, so that a group of generation steps always rolls the same values for a seed
public enum GenerationGroup
{
    DialogueEvents = 12
}
