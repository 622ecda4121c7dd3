// Shared by the stand-in site pages: calls to the exchange's integration API, with the punter's
// session when one is logged on (the session cookie), else as integration partner 1.
async function iapi(api, request) {
	const token = (document.cookie.match(/session=([^;]+)/) || [])[1];
	request = Object.assign(token ? { sessionToken: token } : { integrationPartnerId: 1 }, request);
	return (await fetch('/iapi/' + api, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(request) })).json();
}

// Checks the username and password through the exchange's session call; true when they are right.
async function logIn(username, password) {
	const answer = await iapi('EstablishSession', { partnerUsername: username, cleartextPassword: password, clientIdentifier: location.pathname });
	if (answer.returnCode === 0)
		document.cookie = 'session=' + answer.sessionToken + '; path=/';
	return answer.returnCode === 0;
}

function logOut() {
	document.cookie = 'session=; path=/; max-age=0';
}

async function cards() {
	return (await iapi('ListCards', {})).cards || [];
}

// The card's races, the earliest first.
async function races(cardId) {
	return ((await iapi('ListRaces', { cardIds: [cardId] })).races || []).sort((a, b) => new Date(a.PostTime) - new Date(b.PostTime));
}

function element(tag, attributes, text, onclick) {
	const e = document.createElement(tag);
	Object.entries(attributes).forEach(([name, value]) => e.setAttribute(name, value));
	if (text !== undefined) e.textContent = text;
	if (onclick) e.onclick = () => { onclick(); return false; };
	return e;
}
