using Xunit;

// The apps under test run on one stand-in UI thread each, and the Flickr client keeps static settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
