/*
 * Builds the model's per-realm release map from raw releases, and back, working on clones of the
 * releases. ExpectedDate first computes the latest release date for each realm across all raw
 * configurations. Select then turns that date into the expected date stamped on each model
 * release.
 */
using System;
using System.Collections.Generic;

using RawConfigurations = Most.Configuration.Model.Raw.Configurations;

namespace Most.Configuration.Factory
{
  public static class Releases
  {
    public static Model.Releases Generate( IEnumerable<RawConfigurations.Release> rawReleases, Dictionary<String, DateTime> expectedDates )
    {
      Model.Releases releases = new Model.Releases();

      if( rawReleases != null )
      {
        foreach( var rawRelease in rawReleases )
        {
          // Only the clone's ExpectedDate is set; rawRelease itself is not written to.
          var release = ( RawConfigurations.Release )rawRelease.Clone();
          release.ExpectedDate = ExpectedDate.Select( expectedDates, rawRelease.Realm );

          releases.Add( rawRelease.Realm, release );
        }
      }

      return releases;
    }

    public static RawConfigurations.Releases Generate( Model.Releases releases )
    {
      RawConfigurations.Releases rawReleases = new RawConfigurations.Releases();

      if( releases != null )
      {
        foreach( var release in releases.Values )
          rawReleases.Add( ( RawConfigurations.Release )release.Clone() );
      }

      return rawReleases;
    }

    public static class ExpectedDate
    {
      public static Dictionary<String, DateTime> Generate( RawConfigurations rawConfigurations )
      {
        Dictionary<String, DateTime> expectedDates = new Dictionary<String, DateTime>();

        foreach( var rawConfiguration in rawConfigurations )
        {
          foreach( var release in rawConfiguration.Releases )
          {
            // Keeps the latest ReleaseDate per realm: an earlier date and a later date for the
            // same realm leave the later one, whatever order they arrive in.
            if( expectedDates.TryGetValue( release.Realm, out var recentDate ) )
            {
              if( recentDate < release.ReleaseDate )
                expectedDates[release.Realm] = release.ReleaseDate;
            }
            else
              expectedDates.Add( release.Realm, release.ReleaseDate );
          }
        }

        return expectedDates;
      }

      public static DateTime Select( Dictionary<String, DateTime> expectedDates, String realm )
      {
        // An unknown realm, or a stored date that has already passed, gives Nearest; only a date
        // still in the future is returned as it is.
        if( !expectedDates.TryGetValue( realm, out var expectedDate ) )
          expectedDate = Nearest;
        else return DateTime.UtcNow.CompareTo( expectedDate ) > 0 ? Nearest : expectedDate;

        return expectedDate;
      }

      /// <summary>
      /// Evaluated anew on each access as one day after the current UTC time.
      /// </summary>
      public static DateTime Nearest => DateTime.UtcNow.AddDays( 1 );
    }
  }
}
