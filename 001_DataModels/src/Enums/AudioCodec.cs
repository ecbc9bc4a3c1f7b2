/*
 * Codecs numbered implicitly 0 to 5 by order, so reordering them changes their values.
 */
namespace DataModels.Enums;

public enum AudioCodec
{
    G711u,
    G711a,
    G722,
    G729,
    Opus,
    Ilbc
}
