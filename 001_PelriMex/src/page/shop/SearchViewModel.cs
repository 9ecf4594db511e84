/*
 * Tracks a drill-down path through a genre tree for a search. mSelected holds the chosen genres in
 * order, and Position is how many levels deep the shown list is. Push trims the path to Position
 * and appends. It goes one level deeper only when the genre has children, so a leaf choice can be
 * replaced at the same level. Children shows the top-level genres at Position 0 and otherwise the
 * children of the genre at Position-1, and SelectedLabel joins the path names.
 */
using System;
using System.Collections.ObjectModel;

using PelriMex.data;
using PelriMex.util;
using Xamarin.Forms;

namespace PelriMex.page.shop
{
public class SearchViewModel : NotifyData
{

    protected string mName;
    protected int mPosition;
    protected ObservableCollection<GenreData> mGenres = new ObservableCollection<GenreData>();
    protected ObservableCollection<GenreData> mSelected = new ObservableCollection<GenreData>();
    public void Push(GenreData genre)
    {
        // Drops choices below the current level, so a new pick replaces them. Example: Position 1
        // with [A, B] and Push(C) gives [A, C].
        while (Position < mSelected.Count)
        {
            mSelected.RemoveAt(mSelected.Count - 1);
        }
        mSelected.Add(genre);
        // For a leaf, Position is unchanged, so only the label needs notifying, since the Position
        // setter already raises it in the other branch.
        if (genre.children.Count > 0)
        {
            Position = Position + 1;
        }
        else
        {
            OnPropertyChanged("SelectedLabel");
        }
    }     
    public void Pop()
    {
        // Example: after pushing A, B and leaf L, the path is [A, B, L] at Position 2. Pop trims
        // it to [A] and sets Position 1. At Position 0 it clears everything.
        int tmpPosition = this.Position - 1;
        if( tmpPosition < 0 )
        {
            tmpPosition = 0;
        }
        while (tmpPosition < mSelected.Count)
        {
            mSelected.RemoveAt(mSelected.Count - 1);
        }
        this.Position = tmpPosition;
    }

    public void Clear()
    {
        mGenres.Clear();
        mSelected.Clear();
        this.Position = 0;
    }

    public ObservableCollection<GenreData> Genres
    {
        get
        { 
            return mGenres;
        }
        set
        {
            this.mGenres = value;
            OnPropertyChanged("Genres");
            // At Position 0, Children returns this collection, so it must be re-read.
            OnPropertyChanged("Children");
        }
    }

    public ObservableCollection<GenreData> Children
    {
        get
        {
            if (this.Position == 0)
            {
                return this.mGenres;
            }
            // This needs mSelected to hold at least Position entries, which Push and Pop keep.
            return mSelected[this.Position -1].children;
        }
    }

    public string Name
    {
        get
        {
            return mName;
        }
        set
        {
            this.mName = value;
            this.OnPropertyChanged("Name");
        }
    }

    public int Position
    {
        get
        {
            return mPosition;
        }
        set
        {
            this.mPosition = value;
            this.OnPropertyChanged("Position");
            this.OnPropertyChanged("SelectedLabel");
            this.OnPropertyChanged("Children");
        }
    }

    public string SelectedLabel
    {
        get
        {
            // Example: [Music, Rock] gives "> Music > Rock", and an empty path gives "> ".
            return "> " + GetGenre(" > ");
        }
    }

    public string GetGenre(string connect=",")
    {
        string result = "";
        foreach (GenreData genre in this.mSelected)
        {
            // The separator goes only between names, never before the first one.
            if (result.Length > 0)
            {
                result += connect;
            }
            result += genre.name;
        }
        return result;
    }
}
}
