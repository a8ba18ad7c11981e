/*
 * Direct Transaction subtype without the flags that Load, Copy and Move carry.
 */
using Talritra.Extensions;
using System.Xml.Serialization;

namespace Most.Configuration.Model.Raw.Transaction
{
    public class Remove : Transaction
    {

    }
}
