/*
 * Bindable rotation model whose selection flag raises change notifications; Clone copies the id,
 * name and selection state into a new, separate instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class RotationEntity: ObservableObject
{
    public int RotationId { get; set; }
    public string? Name { get; set; }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public RotationEntity Clone()
    {
        return new RotationEntity
        {
            RotationId = RotationId,
            Name = Name,
            IsSelected = IsSelected
        };
    }
}
