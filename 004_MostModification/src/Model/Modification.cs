namespace Most.Modification.Model
{
    using System;

    /// <summary>
    /// Корректные transactions: 10 и их комбинации; после 11 и их комбинации; ручной патч (Patch)
    /// </summary>
    public partial class Modification : ICloneable
    {
        /// <summary>
        /// Transaction 0 means "no patch" and is not written to storage.
        /// </summary>
        public const int DefaultTransaction = 0;
        /// <summary>
        /// Package and Patch are cloned without null checks, so both must be set first.
        /// </summary>
        public virtual object Clone()
        {
            return new Modification
            {
                Name = this.Name,
                Enabled = this.Enabled,
                Package = (Files)this.Package.Clone(),
                Patch = (File)this.Patch.Clone()
            };
        }

        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Files Package { get; set; }
        /// <summary>
        /// Patch применяется поверх Package; модификация файлов, которые относятся к патчу; транзакции патчей между собой не пересекаюттся
        /// </summary>
        public File Patch { get; set; }

        /// <summary>
        /// Name, Enabled, package transactions and patch transaction decide equality. Package and
        /// Patch must not be null.
        /// </summary>
        public override bool Equals(object obj)
        {
            // invoke for detect modifications diff
            if (obj is Modification o)
                return (
                    o.Name == Name
                    && o.Enabled == Enabled
                    && o.Package.Equals(Package)
                    && o.Patch.Equals(Patch)
                );
            else
                return false;
        }
        public override int GetHashCode()
        {
            return
                GetNameHashCode() ^
                Enabled.GetHashCode() ^
                Package.GetHashCode() ^
                Patch.GetHashCode();
        }
        /// <summary>
        /// A null name hashes as int.MaxValue, so it can still be combined by XOR.
        /// </summary>
        public int GetNameHashCode()
        {
            return Name?.GetHashCode() ?? int.MaxValue;
        }
    }
}
