/// <summary>
/// Tools for getting hash codes, mostly for object permanence/reference.
/// </summary>
public static class HashTools
{
    /// <summary>
    /// Given a key (let's assume this is a 4-byte Color32), returns a hash in the form of a uint.
    /// </summary>
    /// <returns>The hash.</returns>
    /// <param name="key">The key to hash.</param>
    public static uint JenkinsHash(uint key)
    {
        /*
        Jenkins' 32 bit integer hash function
        */
        key = (key + 0x7ed55d16) + (key << 12);
        // Each step relies on uint arithmetic wrapping on overflow, which holds in an unchecked
        // context.
        key = (key ^ 0xc761c23c) ^ (key >> 19);
        key = (key + 0x165667b1) + (key << 5);
        key = (key + 0xd3a2646c) ^ (key << 9);
        key = (key + 0xfd7046c5) + (key << 3);
        key = (key ^ 0xb55a4f09) ^ (key >> 16);
        return key;
    }

    /// <summary>
    /// Given a key (let's assume this is a 4-byte Color32), returns a hash in the form of an int.
    /// </summary>
    /// <returns>The hash.</returns>
    /// <param name="key">The key to hash.</param>
    public static int JenkinsHash(int key)
    {
        // The cast keeps the bit pattern, so a negative key hashes like its uint equivalent.
        return (int)JenkinsHash((uint)key);
    }
}
