// Tests of the effect lists read from the shipped data/effects: video filters by feature mask and transition names and icons.
using System.Collections.Generic;
using MovieStudio.Controls;
using MovieStudio.Interop;
using Xunit;

namespace MovieStudio.Tests
{
    public class EffectsTests
    {
        private static FilterEffectsProvider CreateFilters(long nClearedFeatures)
        {
            // As MainWindow.GetEffectsProvider: the effects folder and the edition's feature mask.
            FilterEffectsProvider provider = new FilterEffectsProvider();
            provider.Init(Moviestudio.Instance.EffectBaseURI, Moviestudio.Instance.GetFeatures().EffectFilterFeatures & ~nClearedFeatures);
            return provider;
        }

        // The effects editor lists each shader filter under its feature bit; the built-in
        // effects (normalize, speed, volume, rotation, flip) are available without a shader.
        [Fact]
        public void EachFeatureBitGetsItsShaderAndBuiltInsHaveNone()
        {
            FilterEffectsProvider provider = CreateFilters(0);

            Dictionary<long, string> shaders = new Dictionary<long, string>
            {
                { FeatureStructDefines.nEffectFilterColor, "coloradjust/effect.xml" },
                { FeatureStructDefines.nEffectFilterSharpen, "sharpen/effect.xml" },
                { FeatureStructDefines.nEffectFilterOldMovie, "oldmovie/effect.xml" },
                { FeatureStructDefines.nEffectFilterGreyscale, "greyscale/effect.xml" },
                { FeatureStructDefines.nEffectFilterSepia, "sepia/effect.xml" },
                { FeatureStructDefines.nEffectFilterInverse, "inversecolor/effect.xml" },
            };
            foreach (KeyValuePair<long, string> shader in shaders)
            {
                Assert.Equal(shader.Value, provider.GetEffectShaderUri(shader.Key)?.ToString());
            }
            foreach (long nBuiltIn in new[] { FeatureStructDefines.nEffectFilterNormalize, FeatureStructDefines.nEffectFilterSpeed,
                                              FeatureStructDefines.nEffectFilterVolume, FeatureStructDefines.nEffectFilterRotation,
                                              FeatureStructDefines.nEffectFilterFlip })
            {
                Assert.True(provider.EffectAvailable(nBuiltIn));
                Assert.Null(provider.GetEffectShaderUri(nBuiltIn));
            }
        }

        // A feature whose bit the edition lacks is not offered, neither a shader filter nor a
        // built-in one.
        [Theory]
        [InlineData(FeatureStructDefines.nEffectFilterSepia)]
        [InlineData(FeatureStructDefines.nEffectFilterSpeed)]
        public void FeatureOutsideTheMaskIsNotOffered(long nFeature)
        {
            FilterEffectsProvider provider = CreateFilters(nFeature);

            Assert.False(provider.EffectAvailable(nFeature));
            Assert.Null(provider.GetEffectShaderUri(nFeature));
        }

        // A transition on the timeline (also one read back from a project) finds its name
        // and icon by its relative effect URI; a filter is no transition.
        [Fact]
        public void TransitionIsFoundByItsRelativeUri()
        {
            TransitionDetailProvider provider = new TransitionDetailProvider();
            provider.Init(Moviestudio.Instance.EffectBaseURI);

            Assert.Equal("Crossfade", provider.GetLocalizedName(new Peru.Uri("crossfade/effect.xml")));
            Assert.EndsWith("/crossfade/icon96.png", provider.GetIconUri96(new Peru.Uri("crossfade/effect.xml")).ToString());
            Assert.Throws<KeyNotFoundException>(() => provider.GetIconUri96(new Peru.Uri("sepia/effect.xml")));
        }
    }
}
