// Keeps a growing transcript's newest step in view, unless the reader has scrolled up to read.

// Whether each scroller was at its bottom when it last moved. A redraw that adds steps does not
// move it, so this still tells where the reader was before the redraw.
const atBottom = new WeakMap();

export function follow(transcript, isNewPage) {
    const scroller = transcript.closest('.main') ?? document.scrollingElement;
    if (!atBottom.has(scroller)) {
        scroller.addEventListener('scroll', () => atBottom.set(scroller,
            scroller.scrollHeight - scroller.scrollTop - scroller.clientHeight < 40));
    }
    if (isNewPage || atBottom.get(scroller) !== false) {
        scroller.scrollTop = scroller.scrollHeight;
        atBottom.set(scroller, true);
    }
}
