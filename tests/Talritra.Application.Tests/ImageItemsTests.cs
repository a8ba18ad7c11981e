/*
 * Checks the single-active rule of ImageItems. Setting IsActive on a member clears the previous
 * active item and raises ActiveChanged, and an item removed, cleared or replaced away no longer
 * affects Active. Replacing the active item passes the active state to the new one. The view-model
 * collection mirrors inserts and removals of its Model, and activation through a view-model item
 * reaches the model.
 */
using System.Collections.Generic;
using Talritra.Control.Model;
using Xunit;

namespace Talritra.Application.Tests
{
    public class ImageItemsTests
    {
        /// <summary>
        /// The nested subclasses exist only to close the generic collection types over ImageItem so
        /// they can be created here.
        /// </summary>
        sealed class Items : ImageItems<ImageItem> { }

        sealed class ItemsViewModel : Talritra.Control.ViewModel.ImageItems<ImageItem>
        {
            /// <summary>
            /// Each model item is wrapped in a generic view-model item, and the ordering and key
            /// checks below read these wrappers.
            /// </summary>
            protected override Talritra.Control.ViewModel.IImageItem<ImageItem> CreateViewModel(ImageItem item)
                => new Talritra.Control.ViewModel.ImageItem<ImageItem>(item);
        }

        [Fact]
        public void Activating_an_item_deactivates_the_previous_one()
        {
            // The second argument makes "a" active from the start, so the collection begins with
            // "a" as Active.
            var a = new ImageItem("a", true);
            var b = new ImageItem("b");
            var items = new Items { a, b };
            var changes = new List<ImageItem>();
            items.ActiveChanged += (s, e) => changes.Add(e);

            b.IsActive = true;

            Assert.False(a.IsActive);
            Assert.Same(b, items.Active);
            // Deactivating "a" raises no separate event: the handler sees one change, the new
            // active item.
            Assert.Equal(new[] { b }, changes);
        }

        [Fact]
        public void Removing_or_deactivating_the_active_item_leaves_none()
        {
            var a = new ImageItem("a", true);
            var b = new ImageItem("b");
            var items = new Items { a, b };

            a.IsActive = false;
            Assert.Null(items.Active);

            b.IsActive = true;
            // Removing the active item clears Active rather than passing it to a remaining item.
            items.Remove(b);
            Assert.Null(items.Active);

            // Items taken out no longer drive Active.
            b.IsActive = true;
            Assert.Null(items.Active);
            a.IsActive = true;
            // Clear detaches "a" as Remove does, so activating it afterwards leaves Active null.
            items.Clear();
            a.IsActive = true;
            Assert.Null(items.Active);
        }

        [Fact]
        public void Replacing_the_active_item_hands_over_active()
        {
            var a = new ImageItem("a", true);
            var items = new Items { a, new ImageItem("b") };
            var c = new ImageItem("c");

            // The new item "c" is active after the assignment, and setting the old item "a" active
            // afterwards no longer moves Active.
            items[0] = c;

            Assert.True(c.IsActive);
            Assert.Same(c, items.Active);
            a.IsActive = true;
            Assert.Same(c, items.Active);
        }

        [Fact]
        public void View_model_follows_the_model_and_activates_through_it()
        {
            var a = new ImageItem("a", true);
            var b = new ImageItem("b");
            var model = new Items { a, b };
            var viewModel = new ItemsViewModel { Model = model };

            Assert.Equal("a", viewModel.Active.Key);

            // Activation set on the view-model wrapper goes to the model item, which deactivates
            // "a".
            viewModel[1].IsActive = true;
            Assert.False(a.IsActive);
            Assert.Equal("b", viewModel.Active.Key);

            model.Insert(0, new ImageItem("c"));
            Assert.Equal(new[] { "c", "a", "b" }, new[] { viewModel[0].Key, viewModel[1].Key, viewModel[2].Key });

            model.Remove(b);
            Assert.Null(viewModel.Active);
            Assert.Equal(2, viewModel.Count);
        }
    }
}
